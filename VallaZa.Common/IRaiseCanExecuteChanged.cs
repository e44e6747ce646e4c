namespace VallaZa.Wpf.Common
{
    /// <summary>
    /// A command that can be told to have its CanExecute asked again.
    /// </summary>
    public interface IRaiseCanExecuteChanged
    {
        void RaiseCanExecuteChanged();
    }
}
