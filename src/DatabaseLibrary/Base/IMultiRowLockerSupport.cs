namespace DatabaseLibrary.Base
{
    /// <summary>
    /// Implementers must tolerate a null locker on both get and set, since null is an allowed value
    /// either way.
    /// </summary>
    public interface IMultiRowLockerSupport
    {
        /// <summary>
        /// Gets the MultiRowLocker for this object.  (see classes that implement this interface for master documentation on how this is used).
        /// Method can return null.
        /// </summary>
        /// <returns>null or an instance of an IMultiRowLocker</returns>
        IMultiRowLocker GetMultiRowLocker();
        /// <summary>
        /// Sets the MultiRowLocker for this instance 
        /// </summary>
        /// <param name="MRL">null or an instance of IMultiRowLocker</param>
        void SetMultiRowLocker(IMultiRowLocker MRL);
    }
}
