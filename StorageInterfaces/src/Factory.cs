namespace StorageInterfaces;

public static class Factory
{
    /// <summary>
    /// Creates an storage object from a string descriptor. The string has the form: XXXXXXXXXXXXXXX where XXXXXXX are
    /// the custom object descriptor. The first string is the name of the instance and the second string the type
    /// </summary>
    /// <param name="def"></param>
    /// <returns></returns>
    public static StorageInterface? Create(string def)
    {
        // A null or empty descriptor yields null, the same result as an unknown type.
        if (string.IsNullOrEmpty(def))
            return null;

        // Fields are read by position, so a value containing SEPARATOR shifts every later field.
        // Too few parts throws on indexing.
        string[] parts = def.Split(StorageInterface.SEPARATOR); // if name field contains this... no way!

        string name = parts[0];

        string type = parts[1];

        if (type == "webdav")
        {
            return new WebDAVInterface(name, parts[2], parts[3], parts[4], parts[5]);
        }

        if (type == "s3")
        {
            return new S3Interface(name, parts[2], parts[3], parts[4], parts[5], parts[6]);
        }

        if (type == "local")
        {
            return new LocalFileSystemInterface(name, parts[2]);
        }

        return null;
    }
}
