/*
 * Holds the engine's machine-level settings on top of the LorlaVel settings base class. Current
 * creates one shared instance on first access and loads it once. Every later read through Current
 * sees the same object and any changes made to it. Each property reads its value through GetValue
 * under its own name, with a fallback given in code, and writes through SetValue. Nothing here
 * saves, so callers call Save themselves, as the management service does after each change.
 */
using System;

namespace LorlaVel.StoreConnector.Core
{
    public class EngineSettings : LorlaVel.VSF.DataStore.Settings
    {
        /// <summary>
        /// The base is given Level.Machine, and every instance made here uses that level.
        /// </summary>
        public EngineSettings()
            : base(Level.Machine)
        {
        }

        private static EngineSettings _current;
        public static EngineSettings Current
        {
            get
            {
                // The first access builds and loads the instance. Later accesses skip both steps
                // and return the cached object, so settings are read from storage only once per
                // process unless Load is called again.
                if (_current == null)
                {
                    _current = new EngineSettings();
                    _current.Load();
                }
                return _current;
            }
        }

        public string AccessKey
        {
            // The second argument of GetValue is the fallback for this name. The result is cast to
            // String, so a stored value of another type makes the getter throw.
            get { return (String)GetValue("AccessKey", ""); }
            set { SetValue("AccessKey", value); }
        }

        public string StoreKey
        {
            get { return (String)GetValue("StoreKey", ""); }
            set { SetValue("StoreKey", value); }
        }
        public string StorePassword
        {
            // The fallback here is a non-empty literal, unlike StoreKey's empty string.
            get { return (String)GetValue("StorePassword", "x"); }
            set { SetValue("StorePassword", value); }
        }
        public Int32 LocationId
        {
            // Casting the object to Int32 is an unboxing, and it only succeeds for a boxed Int32.
            // A stored long or string throws InvalidCastException.
            get { return (Int32)GetValue("LocationId", 0); }
            set { SetValue("LocationId", value); }
        }
        public Boolean UseDefaultUrl
        {
            // This defaults to true, so the custom URL below matters only once this flag has been
            // set to false.
            get { return (Boolean)GetValue("UseDefaultUrl", true); }
            set { SetValue("UseDefaultUrl", value); }
        }
        public string CustomUrl
        {
            get { return (String)GetValue("CustomUrl", ""); }
            set { SetValue("CustomUrl", value); }
        }
        public Int32 WebServiceTimeout
        {
            // The fallback is 0, and this class gives 0 no meaning of its own. Whatever reads the
            // timeout decides how to treat it.
            get { return (Int32)GetValue("WebServiceTimeout", 0); }
            set { SetValue("WebServiceTimeout", value); }
        }
        public String GiftCardActivateLookupCode
        {
            // The activate lookup code and the tender code below share the same fallback text, so
            // both read the same until one is set.
            get { return (String)GetValue("GiftCardActivateLookupCode", "GIFTCARD"); }
            set { SetValue("GiftCardActivateLookupCode", value); }
        }
        public String GiftCardIncrementLookupCode
        {
            get { return (String)GetValue("GiftCardIncrementLookupCode", "GIFTCARDINC"); }
            set { SetValue("GiftCardIncrementLookupCode", value); }
        }
        public String GiftCardTenderLookupCode
        {
            get { return (String)GetValue("GiftCardTenderLookupCode", "POS.GiftCardTender"); }
            set { SetValue("GiftCardTenderLookupCode", value); }
        }
        public String GiftCardTenderCode
        {
            get { return (String)GetValue("GiftCardTenderCode", "GIFTCARD"); }
            set { SetValue("GiftCardTenderCode", value); }
        }
        public String LoyaltyTenderLookupCode
        {
            get { return (String)GetValue("LoyaltyTenderLookupCode", "POS.LoyaltyTender"); }
            set { SetValue("LoyaltyTenderLookupCode", value); }
        }
        public String LoyaltyTenderCode
        {
            get { return (String)GetValue("LoyaltyTenderCode", "LOYALTY"); }
            set { SetValue("LoyaltyTenderCode", value); }
        }
        public String ShipServiceLookupCode
        {
            get { return (String)GetValue("ShipServiceLookupCode", "POS.ShippingService"); }
            set { SetValue("ShipServiceLookupCode", value); }
        }
        public String TaxLookupCode
        {
            get { return (String)GetValue("TaxLookupCode", "POS.SalesTax"); }
            set { SetValue("TaxLookupCode", value); }
        }
    }
}
