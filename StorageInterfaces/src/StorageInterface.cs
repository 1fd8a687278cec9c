namespace StorageInterfaces;

/// <summary>
/// General abstract class for a generic store
/// </summary>
public abstract class StorageInterface
{
    public abstract string GetName();
    public abstract string InfoToShow();
    public abstract void SetLog(Action<string> logfn); // set a function to show messages

    /// <summary>
    /// Factory.Create splits descriptors on this string: the name comes first, then the type, then
    /// that type's constructor arguments in order. A field containing it breaks that order, so it
    /// must never appear inside a value.
    /// </summary>
    public const string SEPARATOR = "<::sep::>";
    public const string CANCELLED = "<cancelled>";

    /// <summary>
    /// Connect to the storage system instance
    /// </summary>
    /// <returns>empty string or null if connected or an error message, even in http format, maybe multiline</returns>
    public abstract Task<string> Connect(CancellationToken ct = default);


    /// <summary>
    /// Return if a path exists or not
    /// </summary>
    /// <returns>true, null if exists
    /// false, null if not exists
    /// false, message in case of error</returns>
    public abstract Task<(bool, string)> Exists(string path, CancellationToken ct = default);


    /// <summary>
    /// Retrieves properties of a resource at the given path.
    /// </summary>
    /// <param name="path">Remote path at the storage-interface to query</param>
    /// <param name="ct">CancellationToken or none</param>
    /// <returns>Dictionary of properties or null if not found or on errors, null if ok or a message otherwise</returns>
    public abstract Task<(Dictionary<string, string> properties, string message)> Propfind(string path, CancellationToken ct = default);

    /// <summary>
    /// renames a directory or a file
    /// </summary>
    /// <param name="src">source</param>
    /// <param name="dst">destination</param>
    /// <param name="onProgress">callback that receives feedback of percentual of completion during the action</param>
    /// <returns>null on success or an string message otherwise</returns>
    public abstract Task<string> Move(string src, string dst, Action<double> onProgress, CancellationToken ct = default);

    /// <param name="srcs">list of folders or files to be deleted</param>
    public abstract Task<string> Delete(ICollection<string> srcs, CancellationToken ct = default);

    /// <summary>
    /// Lists folders and files in a path
    /// </summary>
    /// <returns>null on not found or error, a list of elements or empty list if no elements</returns>
    public abstract Task<(List<(int, string, ulong, DateTime)>? entries, string? message)> 
            List(string dir, CancellationToken ct = default);

    /// <returns>null on success, an error string otherwise</returns>
    public abstract Task<string> CreateDirectory(string path, CancellationToken ct = default);

    /// <returns>null on success, an error string otherwise</returns>
    public abstract Task<string> DeleteDirectory(string path, CancellationToken ct = default);

    /// <summary>
    /// Obtains a shared link to the src element (file or folder) that will last duration
    /// </summary>
    /// <param name="src"></param>
    /// <param name="duration">time that the link must last, zero means infinite</param>
    /// <returns>null if not possible and message with explanation;string with no multilines: a http link is returned
    /// a multiline the share result is obtained in the second string</returns>
    public abstract (string? link, string message) GetLink(string src, TimeSpan duration);


    /// <summary>
    /// The overload is chosen by which argument is a Stream. Here the caller's stream is the source
    /// and dst is a path inside the store.
    /// </summary>
    public abstract Task<string> Copy(Stream localSrc, string dst, Action<double> onProgress, CancellationToken ct = default);
    /// <summary>
    /// Here src is a path inside the store, and its contents are written into the caller's stream.
    /// </summary>
    public abstract Task<string> Copy(string src, Stream localDst, Action<double> onProgress, CancellationToken ct = default);
}
