/*
 * Error codes for a search session. ConnectionLost is what the client reports itself when the
 * connection closes early.
 */
namespace Ixdalin.Dralevo.FssClient;

public enum SessionError
{
    NoError = 0x0,
    SearchCancelled = 0x1,
    TIDNotFound = 0x02,
    InvalidUrl = 0x03,
    InvalidSearchConfig = 0x04,
    InvalidSearchType = 0x05,
    InvalidTime = 0x06,
    RTPRecvTimeout = 0x7,
    InternalError = -32768,
    ConnectionLost = int.MinValue
}
