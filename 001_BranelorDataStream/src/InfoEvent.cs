namespace Branelor.DataStream
{
    /// <summary>
    /// Describes one event source of an event stream.
    /// </summary>
    public class InfoEvent : InfoBase
    {
        public InfoEvent() : base()
        {
            name = "InfoEvent";
        }

        public InfoEvent Copy()
        {
            InfoEvent newInfo = new InfoEvent();
            newInfo.Copy(this);
            return newInfo;
        }

        public void Copy(InfoEvent info)
        {
            base.Copy(info);
        }
    }
}
