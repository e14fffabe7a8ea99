/*
 * One merchant-defined field: a string ID, name, type and a read-only reference to its option
 * list. The constants mark ID bounds 1 and 20, which this class does not enforce.
 */
using System;
using System.Collections.Generic;

namespace PaymentGatewaySwipe
{
    public class MerchantDefinedField
    {
        public const int MAX_FIELD_ID = 20;
        public const int MIN_FIELD_ID = 1;

        public String ID { get; set; }

        public String Name { get; set; }

        public String Type { get; set; }

        public List<String> Options { get { return options; } }
        private List<String> options = new List<String>();
    }
}
