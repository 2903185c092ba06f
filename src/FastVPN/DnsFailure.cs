/*
 * Declares an empty exception type that can be thrown and caught apart from other exceptions.
 */
using System.Net.Sockets;

namespace FastVPN;

public sealed class DnsFailure : Exception;
