namespace Zalbevan
{
    using System;

    public interface INativeService
    {
        /// <summary>
        /// Read and set whether the service starts automatically.
        /// </summary>
        Boolean IsServiceAutoStartupEnabled();
        void EnableServiceAutoStartup(Boolean enable);
    }
}
