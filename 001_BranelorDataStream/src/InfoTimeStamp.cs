namespace Branelor.DataStream
{
    /// <summary>
    /// Describes one timestamp source of a timestamp stream.
    /// </summary>
    public class InfoTimeStamp : InfoBase
    {
        public InfoTimeStamp() : base()
        {
            name = "InfoTimeStamp";
        }

        public InfoTimeStamp Copy()
        {
            InfoTimeStamp newInfo = new InfoTimeStamp();
            newInfo.Copy(this);
            return newInfo;
        }

        public void Copy(InfoTimeStamp info)
        {
            base.Copy(info);
        }
    }
}
