namespace Zalbevan
{
    public interface INativeBluetooth
    {
    }
}
