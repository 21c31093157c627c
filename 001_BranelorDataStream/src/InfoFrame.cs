namespace Branelor.DataStream
{
    /// <summary>
    /// Describes one frame source of a stream or segment.
    /// </summary>
    public class InfoFrame : InfoBase
    {
        public InfoFrame() : base()
        {
            name = "InfoFrame";
        }

        public InfoFrame Copy()
        {
            InfoFrame newInfo = new InfoFrame();
            newInfo.Copy(this);
            return newInfo;
        }

        public void Copy(InfoFrame info)
        {
            base.Copy(info);
        }
    }
}
