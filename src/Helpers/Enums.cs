/*
 * Nested enum of dialog outcomes; None is the default value.
 */
namespace EvroFen.Helpers
{
    public class Enums
    {
        public enum DialogResult
        {
            None,
            Ok,
            Cancel,
            Error
        }
    }
}
