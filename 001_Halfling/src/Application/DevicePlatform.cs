namespace Halfling.Application
{
    /// <summary>
    /// The device backends a DeviceFactory can create; chosen with the "platform" command-line
    /// argument by name.
    /// </summary>
    public enum DevicePlatform
    {
        /// <summary>
        /// An SDL 1.2 window, mouse and keyboard, OpenGL drawing and OpenAL sound, from the
        /// backend assembly.
        /// </summary>
        SdlOpenGL,
    }
}
