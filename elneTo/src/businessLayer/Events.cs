/*
 * Holds the latest message text and broadcasts it: assigning Message stores the value, then raises
 * NewMessage to every subscriber.
 */
using System;

namespace elneTo.businessLayer
{
    public class Events
    {
        string message;
        public string Message
        {
            get { return message; }
            set { message = value; onNewMessage(message); }
        }

        public event Action<string> NewMessage;

        public void onNewMessage(string msg)
        {
            NewMessage?.Invoke(msg); // Verifica se ci sono sottoscritti prima di chiamare
        }
    }
}
