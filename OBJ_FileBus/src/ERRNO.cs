namespace OBJ_FileBus
{
    /// <summary>
    /// The outcome of a file-bus order; NOERR and READING are the names the UI uses for OK and DOING.
    /// </summary>
    public enum ERRNO
    {
        OK,
        NOEXIST,
        DOING,
        ERROR,
        PUSH,
        NOCONNECT,
        NOERR = OK,
        READING = DOING,
    }
}
