namespace WindowsGame1.MyUI
{
    /// <summary>
    /// A dialog form supplied by the platform UI; the IForm* interfaces add what each editor holds.
    /// </summary>
    public interface IMyForm
    {
    }
}
