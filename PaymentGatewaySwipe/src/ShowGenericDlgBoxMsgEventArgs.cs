using System;

namespace PaymentGatewaySwipe
{
    // Delegate declaration.
    public delegate void ShowGenericDlgBoxMsgEventHandler(object sender, string e);
}
