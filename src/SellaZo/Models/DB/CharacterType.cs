/*
 * Defines the four character type strings and a list holding all of them, in the order Staff,
 * Customer, VIP, UniqueCustomer.
 */
using System.Collections.Generic;

namespace SellaZo.Models.DB
{
    public static class CharacterType
    {
        public const string Staff = "staff";
        public const string Customer = "customer";
        public const string VIP = "vip";
        public const string UniqueCustomer = "unique customer";

        public static List<string> AllTypes = new List<string> { Staff, Customer, VIP, UniqueCustomer };
    }
}
