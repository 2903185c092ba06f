namespace RalraNex
{
    /// <summary>
    /// The texts of the locations window, a resource of the application.
    /// </summary>
    public class strings_locations
    {
        public string Bestavailable_SelectButton
        {
            get { return "Connect to Best Available"; }
        }
    }
}
