namespace RalraNex
{
    public interface IBeforeConnectWindowWrapper
    {
        bool? ShowDialog();
    }

    /// <summary>
    /// Shows a new first-connection notice as a dialog each time.
    /// </summary>
    public class BeforeConnectWindowWrapper : IBeforeConnectWindowWrapper
    {
        private readonly VPNWindowExpanded _expanded;

        public BeforeConnectWindowWrapper(VPNWindowExpanded expanded)
        {
            _expanded = expanded;
        }

        public bool? ShowDialog()
        {
            return new BeforeConnectWindow(_expanded).ShowDialog();
        }
    }
}
