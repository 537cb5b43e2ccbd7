namespace iTextSharp.text.exceptions
{
    /**
     * Provides a BadPasswordException with a more user-friendly name
     */
    public class BadOwnerPasswordException : BadPasswordException
    {
        /**
         * Constructs a new <CODE>BadOwnerPasswordException</CODE>.
         */
        public BadOwnerPasswordException() : base("Bad owner password") { }

        /**
         * Constructs a <CODE>BadOwnerPasswordException</CODE> with a detail message.
         * @param message the detail message
         */
        public BadOwnerPasswordException(string message) : base(message) { }
    }
}
