/*
 * Carries one text message to handlers of an LCD display change; the constructor sets it, and the
 * Message property can read or replace it later.
 */
using System;

namespace PaymentGatewaySwipe
{
    public class ChangeLCDEventArgs : EventArgs
    {
        private String message;
        public String Message
        {
            get
            {
                return message;
            }

            set
            {
                message = value;
            }
        }

        public ChangeLCDEventArgs(String text)
        {
            message = text;
        }
    }
}
