/// <summary>
/// Connection result codes; Ok is 0 and each failure kind is nonzero.
/// </summary>
public enum ConnectionError { Ok, WrongHost, WrongConnection, WrongChannel, NoResources, BadMessage, Timeout, MessageToLong, WrongOperation, VersionMismatch, CRCMismatch, DNSFailure, UnexpectedError, ClientError, ServerError, Cancelled };
