namespace Zalbevan
{
    public class ZalbevanMidiDevices : IZalbevanMidiDevices
    {
    }
}
