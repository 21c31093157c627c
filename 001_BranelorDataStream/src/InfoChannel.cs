namespace Branelor.DataStream
{
    /// <summary>
    /// Describes one analog channel of a stream or segment source.
    /// </summary>
    public class InfoChannel : InfoBase
    {
        public InfoChannel() : base()
        {
            name = "InfoChannel";
        }

        public InfoChannel Copy()
        {
            InfoChannel newInfo = new InfoChannel();
            newInfo.Copy(this);
            return newInfo;
        }

        public void Copy(InfoChannel info)
        {
            base.Copy(info);
        }
    }
}
