namespace Zalbevan.Midi
{
    public interface IMidiDevice
    {
    }
}
