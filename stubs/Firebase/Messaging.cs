// Stand-in for Firebase Messaging: hands every TokenReceived subscriber a token on the next frame.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Firebase.Messaging
{
    public class FirebaseNotification
    {
    }

    public class FirebaseMessage
    {
        public string CollapseKey { get; set; }
        public string From { get; set; } = "";
        public IDictionary<string, string> Data { get; set; } = new Dictionary<string, string>();
        public string MessageId { get; set; }
        public string MessageType { get; set; }
        public FirebaseNotification Notification { get; set; }
        public string Priority { get; set; }
        public byte[] RawData { get; set; }
        public string To { get; set; }
    }

    public sealed class TokenReceivedEventArgs : EventArgs
    {
        public TokenReceivedEventArgs(string token) => Token = token;

        public string Token { get; }
    }

    public sealed class MessageReceivedEventArgs : EventArgs
    {
        public MessageReceivedEventArgs(FirebaseMessage message) => Message = message;

        public FirebaseMessage Message { get; }
    }

    public static class FirebaseMessaging
    {
        static EventHandler<TokenReceivedEventArgs> tokenReceived;

        static FirebaseMessaging() => EngineLoop.Resetting += () =>
        {
            tokenReceived = null;
            MessageReceived = null;
        };

        /// <summary>This device's push token, made once per run.</summary>
        public static string Token { get; } = "push-" + Guid.NewGuid().ToString("N");

        /// <summary>A new handler gets the token on the next frame (if still subscribed then).</summary>
        public static event EventHandler<TokenReceivedEventArgs> TokenReceived
        {
            add
            {
                tokenReceived += value;
                EngineLoop.RunNextFrame(() =>
                {
                    if (tokenReceived != null && Array.IndexOf(tokenReceived.GetInvocationList(), value) >= 0)
                        value(null, new TokenReceivedEventArgs(Token));
                });
            }
            remove => tokenReceived -= value;
        }

        /// <summary>
        /// Nothing in this stub raises it, unlike Firebase, which raises it when a message arrives.
        /// </summary>
        public static event EventHandler<MessageReceivedEventArgs> MessageReceived;

        /// <summary>
        /// Empty body: no topic subscription, whereas Firebase subscribes the device so messages
        /// sent to the topic arrive.
        /// </summary>
        public static void Subscribe(string topic)
        {
        }
    }
}
