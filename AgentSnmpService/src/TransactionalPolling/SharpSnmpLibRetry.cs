/*
 * Retries SharpSnmpLib get and get-next requests that time out by wrapping each GetResponse call
 * in SharpSnmpLibTimoutRetry. Only the library's TimeoutException is retried; any other exception
 * passes straight out. Each extension overload defaults to 4 attempts, with or without an explicit
 * UDP socket.
 */
using System;
using System.Net;
using System.Net.Sockets;
using Lextm.SharpSnmpLib.Messaging;

namespace Agent.SnmpService.TransactionalPolling
{
    //https://github.com/lextudio/sharpsnmplib/issues/174
    public static class SharpSnmpLibRetry
    {
        /// <summary>
        /// maxRetries counts total attempts: with 4, the action runs up to four times and the
        /// fourth timeout is rethrown. If maxRetries is 0 or less, the loop never runs and a plain
        /// Exception is thrown.
        /// </summary>
        public static T SharpSnmpLibTimoutRetry<T>(Func<T> action, int maxRetries = 10) {
            var retries = 0;
            while (retries < maxRetries)
            {
                try
                {
                    return action();
                }
                catch(Lextm.SharpSnmpLib.Messaging.TimeoutException)
                {
                    retries++;
                    if (retries >= maxRetries)
                    {
                        throw;
                    }
                }
            }
            throw new Exception();
        }

        public static ISnmpMessage GetResponseWithRetry(this GetRequestMessage message, int timeout, IPEndPoint receiver, Socket udpSocket, int retries = 4)
        {
            return SharpSnmpLibTimoutRetry(() => message.GetResponse(timeout, receiver, udpSocket), retries);
        }

        public static ISnmpMessage GetResponseWithRetry(this GetRequestMessage message, int timeout, IPEndPoint receiver, int retries = 4)
        {
            return SharpSnmpLibTimoutRetry(() => message.GetResponse(timeout, receiver), retries);
        }

        public static ISnmpMessage GetResponseWithRetry(this GetNextRequestMessage message, int timeout, IPEndPoint receiver, Socket udpSocket, int retries = 4)
        {
            return SharpSnmpLibTimoutRetry(() => message.GetResponse(timeout, receiver, udpSocket), retries);
        }

        public static ISnmpMessage GetResponseWithRetry(this GetNextRequestMessage message, int timeout, IPEndPoint receiver, int retries = 4)
        {
            return SharpSnmpLibTimoutRetry(() => message.GetResponse(timeout, receiver), retries);
        }
    }
}
