/*
 * A command pairing an ad id with a client name, a client phone and a MogoStatusRequest status.
 */
using quavelix.Data.Base;

namespace quavelix.Data.Commands
{
    public class AddMogoDataCommand : CommandBase
    {
        public long AdId { get; set; }

        public string ClientName { get; set; }

        public string ClientPhone { get; set; }

        public MogoStatusRequest RequestStatus { get; set; }
     }
}
