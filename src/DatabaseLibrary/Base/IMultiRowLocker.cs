namespace DatabaseLibrary.Base
{
    /// <summary>
    /// A locker of several rows, handed around through IMultiRowLockerSupport.
    /// </summary>
    public interface IMultiRowLocker
    {
    }
}
