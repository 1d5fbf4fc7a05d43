/*
 * Holds message, title and executable-name strings as plain settable properties, with no logic or
 * checks of their own.
 */
namespace BradaNex {
    class FallBackProviderParams {
        public string FallBackMsg { get; set; }
        public string FallBackTitle { get; set; }
        public string ExeName { get; set; }
        public string QuitMsg { get; set; }
        public string QuitTitle { get; set; }
    }
}
