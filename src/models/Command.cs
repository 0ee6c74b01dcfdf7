/*
 * Pairs a request with the registrar's response and the status decoded from it. The one-argument
 * constructor leaves the response empty until AddResponse fills it in and sets Executed.
 */
namespace LibRro.models
{
    public class Command
    {
        /// <summary>
        /// Executed stays false in this constructor; only AddResponse sets it to true.
        /// </summary>
        public Command(RequestCommand requestCommand, ResponseCommand responseCommand, RroDetails rroDetails)
        {
            RequestCommand = requestCommand;
            ResponseCommand = responseCommand;
            RroDetails = rroDetails;
        }
        public Command(RequestCommand requestCommand)
        {
            RequestCommand = requestCommand;
        }

        public bool Executed { get; set; }
        public RequestCommand RequestCommand { get; set; }
        public ResponseCommand ResponseCommand { get; set; }
        public RroDetails RroDetails { get; set; }

        public void AddResponse(ResponseCommand responseCommand, RroDetails rroDetails)
        {
            ResponseCommand = responseCommand;
            RroDetails = rroDetails;
            Executed = true;
        }
    }
}
