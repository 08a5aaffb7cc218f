/*
 * Holds one engine ignition setup: ignition type, cylinder count, firing order, number-one
 * trigger, polarity, RPM factor and stroke. Edits are checked against fixed tables of allowed
 * cylinder counts, firing orders and polarity patterns. The constructors fill those tables, then
 * derive the per-type support flags and a map from each cylinder to its firing position, so the
 * tables must exist before any validation or mapping runs. The setters check against the current
 * cylinder count, so the count has to change before the firing order or polarity that goes with
 * it. Only the settings carry Xml attributes; the modifiable and supported flags are rebuilt in
 * code.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Dortatro.Scope.Common.Library
{
    /// <summary>
    /// When XmlSerializer rebuilds an instance, it runs the parameterless constructor first, so the
    /// tables exist before the FiringOrder setter validates. The read-only flag properties are not
    /// written, so after loading the modifiable flags are all true again and the supported flags
    /// follow whatever IgnitionType is assigned.
    /// </summary>
    [Serializable]
    public class Ignition
    {
        /// <summary>
        /// Each XmlEnum name is the short code written in place of the member name. Each type
        /// selects a different row in SetSupportedAttributes and a different list of cylinder
        /// counts in GetCylinders.
        /// </summary>
        public enum Type : int
        {
            [XmlEnum(Name = "Cl")]
            Conventional = 0,
            [XmlEnum(Name = "WS")]
            WasteSpark,
            [XmlEnum(Name = "D")]
            Direct,
            [XmlEnum(Name = "O")]
            Other
        }
       
        /// <summary>
        /// C and P are the serialized codes; SetSupportedAttributes decides, per ignition type,
        /// whether each of the two triggers is offered.
        /// </summary>
        public enum Number1Trigger : int
        {
            [XmlEnum(Name = "C")]
            Coil=0,
            [XmlEnum(Name = "P")]
            Plug,
            /// <summary>
            /// Name used for triggering on every firing (the coil), so it is the same value as Coil.
            /// </summary>
            Fire = Coil
        }

        /// <summary>
        /// x2 has value 0, so the enum order differs from the order returned by GetRPMFactorTexts.
        /// The d in each serialized code becomes a slash in the display text used by
        /// GetRPMFactorText and GetRPMFactor, so d4 shows as /4.
        /// </summary>
        public enum RPM_Factor : int
        {
            [XmlEnum(Name = "x2")]
            x2 = 0,
            [XmlEnum(Name = "x1.5")]
            x1_5,
            [XmlEnum(Name = "x1")]
            x1,
            [XmlEnum(Name = "d2")]
            d2,
            [XmlEnum(Name = "d3")]
            d3,
            [XmlEnum(Name = "d4")]
            d4,
            [XmlEnum(Name = "d5")]
            d5,
            [XmlEnum(Name = "d6")]
            d6,
            [XmlEnum(Name = "d7")]
            d7,
            [XmlEnum(Name = "d8")]
            d8
        }

        /// <summary>
        /// Serialized as the digits 2 and 4; SetSupportedAttributes marks the stroke unsupported in
        /// all four of its rows.
        /// </summary>
        public enum Engine_Stroke : int
        {
            [XmlEnum(Name = "2")]
            Two = 0,
            [XmlEnum(Name = "4")]
            Four
        }

        #region Constructor

        /// <summary>
        /// Builds the default six-cylinder conventional setup. Fields are assigned directly, so
        /// property validation is skipped and the defaults must agree with the tables: "1 2 3 4 5
        /// 6" is a listed six-cylinder order, and "+ + + - - -" has three of each sign.
        /// </summary>
        public Ignition()
        {
            
            m_type = Type.Conventional;
            m_numberOfCylinders = 6;
            m_firingOrder = "1 2 3 4 5 6";
            m_numberOneTrigger = Number1Trigger.Plug;
            m_polarity = "+ + + - - -";
            m_rpmFactor = RPM_Factor.x1;
            m_engineStroke = Engine_Stroke.Four;

            // The tables are created before anything reads them, because
            // CalculateFiringOrderCylinderIndex and every later validation search
            // m_firingOrderTexts.
            CreateFiringOrderTexts();
            CreatePolarityOrderTexts();

            ////modifiable attribute
            m_isModifiableType = true;
            m_isModifiableNumberOfCylinders = true;
            m_isModifiableFiringOrder = true;
            m_isModifiableNumberOneTriggerCoil = true;
            m_isModifiableNumberOneTriggerPlug = true;
            m_isModifiablePolarity = true;
            m_isModifiableRPMFactor = true;
            m_isModifiableEngineStroke = true;
            
            //set attibutes support
            m_isSupportedType = true;
            m_isSupportedNumberOfCylinders = true;
            m_isSupportedFiringOrder = true;
            m_isSupportedNumberOneTriggerCoil = true;
            m_isSupportedNumberOneTriggerPlug = true;
            m_isSupportedPolarity = true;
            m_isSupportedRPMFactor = true;
            m_isSupportesdEngineStroke = true;

            SetSupportedAttributes();
            // For "1 2 3 4 5 6", each cylinder's firing position is its own number minus one,
            // giving the map 0 to 5.
            CalculateFiringOrderCylinderIndex();
        }

        /// <summary>
        /// Copies another instance field by field; a null argument throws when its first field is
        /// read. The support flags are copied as they stand, and SetSupportedAttributes is not
        /// called to recompute them from the type.
        /// </summary>
        public Ignition(Ignition ignition)
        {

            m_type = ignition.m_type;
            m_numberOfCylinders = ignition.m_numberOfCylinders;
            // String.Copy gives this instance its own string objects for the firing order and
            // polarity.
            m_firingOrder = String.Copy(ignition.m_firingOrder);
            m_numberOneTrigger = ignition.m_numberOneTrigger;
            m_polarity = String.Copy(ignition.m_polarity);
            m_rpmFactor = ignition.m_rpmFactor;
            m_engineStroke = ignition.m_engineStroke;

            // New lists with the same entries mean a later change to one instance's tables does
            // not show in the other.
            m_firingOrderTexts = new List<string>(ignition.m_firingOrderTexts);
            m_PolarityOrderTexts = new List<string>(ignition.m_PolarityOrderTexts);

            ////modifiable attribute
            m_isModifiableType = ignition.m_isModifiableType;
            m_isModifiableNumberOfCylinders = ignition.m_isModifiableNumberOfCylinders;
            m_isModifiableFiringOrder = ignition.m_isModifiableFiringOrder;
            m_isModifiableNumberOneTriggerCoil = ignition.m_isModifiableNumberOneTriggerCoil;
            m_isModifiableNumberOneTriggerPlug = ignition.m_isModifiableNumberOneTriggerPlug;
            m_isModifiablePolarity = ignition.m_isModifiablePolarity;
            m_isModifiableRPMFactor = ignition.m_isModifiableRPMFactor;
            m_isModifiableEngineStroke = ignition.m_isModifiableEngineStroke;

            //set attibutes support
            m_isSupportedType = ignition.IsSupportedType;
            m_isSupportedNumberOfCylinders = ignition.IsSupportedNumberOfCylinders;
            m_isSupportedFiringOrder = ignition.IsSupportedFiringOrder;
            m_isSupportedNumberOneTriggerCoil = ignition.IsSupportedNumberOneTriggerCoil;
            m_isSupportedNumberOneTriggerPlug = ignition.IsSupportedNumberOneTriggerPlug;
            m_isSupportedPolarity = ignition.IsSupportedPolarity;
            m_isSupportedRPMFactor = ignition.IsSupportedRPMFactor;
            m_isSupportesdEngineStroke = ignition.IsSupportesdEngineStroke;

            // The position map is not copied but rebuilt from the copied firing order. A compact
            // order needs the copied m_firingOrderTexts in place for that rebuild.
            CalculateFiringOrderCylinderIndex();
        }

        #endregion
        #region public property

        /// <summary>
        /// Changing the type reruns SetSupportedAttributes, which throws for a value outside the
        /// four members. Cylinder count, firing order and polarity stay as they are even when the
        /// new type does not offer them; for example, switching to WasteSpark keeps 5 cylinders
        /// although GetCylinders no longer lists 5.
        /// </summary>
        [XmlAttribute(AttributeName = "IT")]
        public Type IgnitionType
        {
            get 
            { 
                return m_type; 
            }
            set 
            { 
                m_type = value;
                SetSupportedAttributes();
            }
        }

        /// <summary>
        /// Returns true only for 1 to 6, 8, 10 or 12. The check ignores the ignition type, so 3
        /// passes even though GetCylinders for WasteSpark does not list it.
        /// </summary>
        public bool ValidNumberOfCylinders(uint cylinder)
        {
            bool bRet = false;
            if (IsValidNumberOfCylinders(cylinder))
            {
                bRet = true;
            }
            return bRet;
        }

        /// <summary>
        /// True only when polarity equals one of the given strings exactly, spaces included, so a
        /// padded 10- or 12-cylinder table entry matches only with its trailing spaces.
        /// IsValidPolarity is not used here, and a null polarityOrders array throws on Length.
        /// </summary>
        public bool validPolarity(string polarity, string[] polarityOrders)
        {
            bool bRet = false;
            for (int i = 0, total = polarityOrders.Length; i < total; i++)
            {
                if (polarity == polarityOrders[i])
                {
                    bRet = true;
                    break;
                }
            }
            return bRet;
        }

        /// <summary>
        /// A spaced order whose token count is not an allowed cylinder count makes
        /// GetNumberOfCylinders throw, instead of this method returning false.
        /// </summary>
        public bool validFiringOrder(string firingOrder)
        {
            bool bRet = false;
            if (IsValidFiringOrder(firingOrder))
            {
                bRet = true;
            }
            return bRet;
        }

        /// <summary>
        /// The setter stores only counts that IsValidNumberOfCylinders allows and throws otherwise.
        /// It does not touch the firing order, polarity or position map, which keep describing the
        /// old count until they are set again. Set this before FiringOrder and Polarity, because
        /// their checks compare against it.
        /// </summary>
        [XmlAttribute(AttributeName = "NOC")]
        public uint NumberOfCylinders
        {
            get { return m_numberOfCylinders; }
            set { 
                if (IsValidNumberOfCylinders(value))
                {
                    m_numberOfCylinders = value;
                }
                else
                {
                    throw new Exception("Invalid number of cylinders");
                }
            }
        }

        /// <summary>
        /// A spaced order such as "1 5 3 6 2 4", or the compact "153624", is accepted only if it is
        /// a table entry for the current cylinder count, and it is stored in the form given. With
        /// the default six cylinders, "1 3 4 2" throws until NumberOfCylinders is 4.
        /// </summary>
        [XmlAttribute(AttributeName = "FO")]

        public string FiringOrder
        {
            get { return m_firingOrder; }
            set
            {
                if (IsValidFiringOrder(value))
                {
                    m_firingOrder = value;
                    // The position map must follow every accepted change; otherwise
                    // GetFiringOrderCylinderIndex would answer for the previous order.
                    CalculateFiringOrderCylinderIndex();
                }
                else
                {
                    throw new Exception("Invalid firing order");
                }
            }
        }
        [XmlAttribute(AttributeName = "NOT")]
        public Ignition.Number1Trigger NumberOneTrigger
        {
            get { return m_numberOneTrigger; }
            set { m_numberOneTrigger = value; }
        }
        /// <summary>
        /// An empty string is stored without checks, which clears the polarity for any cylinder
        /// count. Any other value, null included, goes to IsValidPolarity, and null throws there
        /// when Replace is called on it.
        /// </summary>
        [XmlAttribute(AttributeName = "P")]
        public string Polarity
        {
            get { return m_polarity; }
            set 
            {
                if (value != "")
                {
                    if (IsValidPolarity(value))
                    {
                        m_polarity = value;
                    }
                    else
                    {
                        throw new Exception("Invalid polarity");
                    }
                }
                else
                {
                    m_polarity = value;
                }
            }
        }
        
        /// <summary>
        /// No validation: any value is stored, even one that SetSupportedAttributes marks
        /// unsupported for the current type.
        /// </summary>
        [XmlAttribute(AttributeName = "RPMF")]
        public Ignition.RPM_Factor RPMFactor
        {
            get { return m_rpmFactor; }
            set { m_rpmFactor = value; }
        }
        
        [XmlAttribute(AttributeName = "ES")]
        public Engine_Stroke EngineStroke
        {
            get { return m_engineStroke; }
            set { m_engineStroke = value; }
        }

        /// <summary>
        /// The modifiable flags change only through SetAttibuteVisibility. These read-only flag
        /// properties are excluded from the serialized form.
        /// </summary>
        [XmlIgnoreAttribute]
        public bool IsModifiableType
        {
            get { return m_isModifiableType; }
        }
        [XmlIgnoreAttribute]
        public bool IsModifiableNumberOfCylinders
        {
            get { return m_isModifiableNumberOfCylinders; }
        }
        [XmlIgnoreAttribute]
        public bool IsModifiableFiringOrder
        {
            get { return m_isModifiableFiringOrder; }
        }
        [XmlIgnoreAttribute]
        public bool IsModifiableNumberOneTriggerCoil
        {
            get { return m_isModifiableNumberOneTriggerCoil; }
        }
        [XmlIgnoreAttribute]
        public bool IsModifiableNumberOneTriggerPlug
        {
            get { return m_isModifiableNumberOneTriggerPlug; }
        }
        [XmlIgnoreAttribute]
        public bool IsModifiablePolarity
        {
            get { return m_isModifiablePolarity; }
        }
        [XmlIgnoreAttribute]
        public bool IsModifiableRPMFactor
        {
            get { return m_isModifiableRPMFactor; }
        }
        [XmlIgnoreAttribute]
        public bool IsModifiableEngineStroke
        {
            get { return m_isModifiableEngineStroke; }
        }
        /// <summary>
        /// The supported flags are set per ignition type by SetSupportedAttributes and cannot be
        /// assigned from outside.
        /// </summary>
        [XmlIgnoreAttribute]
        public bool IsSupportedType
        {
            get { return m_isSupportedType; }
        }
        [XmlIgnoreAttribute]
        public bool IsSupportedNumberOfCylinders
        {
            get { return m_isSupportedNumberOfCylinders; }
        }
        [XmlIgnoreAttribute]
        public bool IsSupportedFiringOrder
        {
            get { return m_isSupportedFiringOrder; }
        }
        [XmlIgnoreAttribute]
        public bool IsSupportedNumberOneTriggerCoil
        {
            get { return m_isSupportedNumberOneTriggerCoil; }
        }
        [XmlIgnoreAttribute]
        public bool IsSupportedNumberOneTriggerPlug
        {
            get { return m_isSupportedNumberOneTriggerPlug; }
        }
        [XmlIgnoreAttribute]
        public bool IsSupportedPolarity
        {
            get { return m_isSupportedPolarity; }
        }
        [XmlIgnoreAttribute]
        public bool IsSupportedRPMFactor
        {
            get { return m_isSupportedRPMFactor; }
        }
        [XmlIgnoreAttribute]
        public bool IsSupportesdEngineStroke
        {
            get { return m_isSupportesdEngineStroke; }
        }

        #endregion


        #region public method

        /// <summary>
        /// Lists the cylinder counts offered for the current type: nine counts for Conventional and
        /// Direct, the six even counts for WasteSpark, and null for Other, so callers must handle a
        /// null result. An undefined type value throws.
        /// </summary>
        public uint[] GetCylinders()
        {
            uint[] cylinders = null;
            switch (m_type)
            {
                case Type.Conventional:
                case Type.Direct:
                    cylinders = new uint[9] { 1, 2, 3, 4, 5, 6, 8, 10, 12 };
                    break;

                case Type.WasteSpark:
                    cylinders = new uint[6] { 2, 4, 6, 8, 10, 12 };
                    break;

                case Type.Other:
                    break;

                default:
                    throw new Exception("Invalid ignition type");
            }
            return cylinders;
        }

        /// <summary>
        /// Returns the built-in firing orders for the current cylinder count, in table order, by
        /// matching string length. For 6 cylinders GetStringLength gives 11, which picks every
        /// six-cylinder entry such as "1 5 3 6 2 4"; the length test works because each allowed
        /// count has a different length.
        /// </summary>
        public string[] GetFiringOrderTexts()
        {
            // The table is scanned twice, once to size the array and once to fill it, so both
            // loops must use the same test.
            uint matchingStringLength = GetStringLength(m_numberOfCylinders);
            int matchingStringCount = 0;
            foreach (string firingOrder in m_firingOrderTexts)
            {
                if (firingOrder.Length == matchingStringLength)
                {
                    matchingStringCount++;
                }
            }
            string[] firingOrders = new string[matchingStringCount];
            int count = 0;
            foreach (string firingOrder in m_firingOrderTexts)
            {
                if (firingOrder.Length == matchingStringLength)
                {
                    firingOrders[count++] = firingOrder;
                }
            }
            return firingOrders;
        }

        /// <summary>
        /// Works like GetFiringOrderTexts, but for the count passed in rather than the stored one.
        /// The 10- and 12-cylinder entries carry trailing spaces so they reach the lengths 20 and
        /// 26: for 12, twelve signs and eleven separators make 23, and three spaces make 26. Odd
        /// counts return an empty array, and a count outside the allowed set throws.
        /// </summary>
        public string[] GetPolarityOrderTexts(uint numberOfCylinders)
        {
            uint matchingStringLength = GetStringLength(numberOfCylinders);
            int matchingStringCount = 0;
            foreach (string polarity in m_PolarityOrderTexts)
            {
                if (polarity.Length == matchingStringLength)
                {
                    matchingStringCount++;
                }
            }
            string[] polaritys = new string[matchingStringCount];
            int count = 0;
            foreach (string polarity in m_PolarityOrderTexts)
            {
                if (polarity.Length == matchingStringLength)
                {
                    polaritys[count++] = polarity;
                }
            }
            return polaritys;
        }

        /// <summary>
        /// The array is sized by GetNumberOfCylinders, which throws for a disallowed token count. A
        /// compact order is a single token, so "153624" comes back as the one number 153624, and a
        /// token that is not a number makes UInt32.Parse throw.
        /// </summary>
        private uint[] GetFiringOrderCylinders()
        {
            uint cylindersCount = GetNumberOfCylinders(m_firingOrder);
            uint[] cylinders = new uint[cylindersCount];
            // Splitting the firing order into cylinders
            string[] orders = m_firingOrder.Split(new char[] { ' ' });

            int i = 0;
            foreach (string cylinderOrder in orders)
            {
                cylinders[i++] = UInt32.Parse(cylinderOrder);
            }
            return cylinders;
        }

        /// <summary>
        /// Returns the zero-based position at which a cylinder fires: for "1 5 3 6 2 4", cylinder 5
        /// gives 1 and cylinder 4 gives 5. Cylinder 0, or a number past the map length, returns 0,
        /// the same value as the cylinder that fires first.
        /// </summary>
        public uint GetFiringOrderCylinderIndex(uint cylinder)
        {
            if(cylinder<=0 || cylinder>m_firingOrderCylinderIndex.Length)
            {
                return 0;
            }
            return m_firingOrderCylinderIndex[cylinder - 1];
        }

        /// <summary>
        /// Maps a factor to its display text, with divisors written as a slash; GetRPMFactor does
        /// the reverse, so the texts in both methods must stay identical. A value outside the enum
        /// throws.
        /// </summary>
        public string GetRPMFactorText(Ignition.RPM_Factor rpmFactor)
        {
            string text = "";

            switch (rpmFactor)
            {
                case RPM_Factor.x1:
                    text = "x1";
                    break;
                case RPM_Factor.x1_5:
                    text = "x1.5";
                    break;
                case RPM_Factor.x2:
                    text = "x2";
                    break;
                case RPM_Factor.d2:
                    text = "/2";
                    break;
                case RPM_Factor.d3:
                    text = "/3";
                    break;
                case RPM_Factor.d4:
                    text = "/4";
                    break;
                case RPM_Factor.d5:
                    text = "/5";
                    break;
                case RPM_Factor.d6:
                    text = "/6";
                    break;
                case RPM_Factor.d7:
                    text = "/7";
                    break;
                case RPM_Factor.d8:
                    text = "/8";
                    break;
                default:
                    throw new Exception("Invalid RPM factor");
            }
            return text;
        }


        /// <summary>
        /// Builds a new array on each call with x1 first. An index into this array is therefore not
        /// an RPM_Factor value: index 0 is x1, while RPM_Factor 0 is x2.
        /// </summary>
        public string[] GetRPMFactorTexts()
        {
            string[] rpms = new string[] { "x1", "x1.5",
                                            "x2", "/2",
                                            "/3", "/4",
                                            "/5", "/6", "/7", "/8"
            };
            return rpms;
        }

        /// <summary>
        /// The match is exact and case-sensitive, so "X1" or the serialized code "d2" throws.
        /// </summary>
        public Ignition.RPM_Factor GetRPMFactor(string rpmFactor)
        {
            Ignition.RPM_Factor rpm;
            switch (rpmFactor)
            {
                case ("x1"):
                    rpm = RPM_Factor.x1;
                    break;
                case ("x1.5"):
                    rpm = RPM_Factor.x1_5;
                    break;
                case ("x2"):
                    rpm = RPM_Factor.x2;
                    break;
                case ("/2"):
                    rpm = RPM_Factor.d2;
                    break;
                case ("/3"):
                    rpm = RPM_Factor.d3;
                    break;
                case ("/4"):
                    rpm = RPM_Factor.d4;
                    break;
                case ("/5"):
                    rpm = RPM_Factor.d5;
                    break;
                case ("/6"):
                    rpm = RPM_Factor.d6;
                    break;
                case ("/7"):
                    rpm = RPM_Factor.d7;
                    break;
                case ("/8"):
                    rpm = RPM_Factor.d8;
                    break;
                default:
                    throw new Exception("Invalid RPM factor");
            }
            return rpm;
        }

        /// <summary>
        /// Turns every modifiable flag off in playback mode and back on otherwise. The supported
        /// flags and the settings are untouched, so deciding whether a field can be edited takes
        /// both kinds of flag.
        /// </summary>
        public void SetAttibuteVisibility(bool inPlaybackMode)
        {
            if (!inPlaybackMode)
            {
                ////set modifiable attribute
                m_isModifiableType = true;
                m_isModifiableNumberOfCylinders = true;
                m_isModifiableFiringOrder = true;
                m_isModifiableNumberOneTriggerCoil = true;
                m_isModifiableNumberOneTriggerPlug = true;
                m_isModifiablePolarity = true;
                m_isModifiableRPMFactor = true;
                m_isModifiableEngineStroke = true;
            }
            else
            {
                ////set modifiable attribute
                m_isModifiableType = false;
                m_isModifiableNumberOfCylinders = false;
                m_isModifiableFiringOrder = false;
                m_isModifiableNumberOneTriggerCoil = false;
                m_isModifiableNumberOneTriggerPlug = false;
                m_isModifiablePolarity = false;
                m_isModifiableRPMFactor = false;
                m_isModifiableEngineStroke = false;
            }
        }


        /// <summary>
        /// Compares the seven settings only and ignores the flags, tables and position map. Strings
        /// compare exactly, so the compact "123456" and the spaced "1 2 3 4 5 6" count as
        /// different. A null argument, or a null firing order or polarity in this instance, throws.
        /// </summary>
        public bool IsDataSame(Ignition objIgnition)
        {
            bool result=false;
            result = m_type.Equals(objIgnition.m_type) &&
                     m_numberOfCylinders.Equals(objIgnition.m_numberOfCylinders)&&
                     m_firingOrder.Equals(objIgnition.m_firingOrder)&&
                     m_numberOneTrigger.Equals(objIgnition.m_numberOneTrigger)&&
                     m_polarity.Equals(objIgnition.m_polarity)&&
                     m_rpmFactor.Equals(objIgnition.m_rpmFactor)&&
                     m_engineStroke.Equals(objIgnition.m_engineStroke);
            return result;
        }



        #endregion


        #region Protected Methods

        /// <summary>
        /// These nine counts must stay in step with GetStringLength, GetNumberOfCylinders and the
        /// Conventional list in GetCylinders, which use the same values.
        /// </summary>
        protected bool IsValidNumberOfCylinders(uint numberOfCylinders)
        {
            bool valid = false;
            if ((numberOfCylinders == 1) ||
                (numberOfCylinders == 2) ||
                (numberOfCylinders == 3) ||
                (numberOfCylinders == 4) ||
                (numberOfCylinders == 5) ||
                (numberOfCylinders == 6) ||
                (numberOfCylinders == 8) ||
                (numberOfCylinders == 10) ||
                (numberOfCylinders == 12))
            {
                valid = true;
            }
            return valid;
        }

        /// <summary>
        /// Accepts a firing order only if it is a table entry for the current cylinder count,
        /// written either spaced or with every space removed.
        /// </summary>
        protected bool IsValidFiringOrder(string firingOrder)
        {
            bool valid = false; 
            // No space means the compact form. For counts up to eight, its length equals the
            // cylinder count, but two-digit numbers add characters, so the length is corrected.
            // Twelve cylinders give 15 characters (nine single digits and three pairs) and lose 3;
            // ten give 11 and lose 1. An empty string has length 0 and never matches.
            if (firingOrder.Split(new char[] { ' ' }).Length == 1)
            {
                uint firingOrderLengh = (uint)firingOrder.Length;
                if (firingOrderLengh == 15)
                {
                    firingOrderLengh -= 3;
                }
                else if (firingOrderLengh == 13)
                {
                    firingOrderLengh -= 2;
                }
                else if (firingOrderLengh == 11)
                {
                    firingOrderLengh -= 1;
                }

                if (firingOrderLengh == m_numberOfCylinders)
                {
                    // Now check if the firing order is matching any one
                    foreach (string firingOrders in m_firingOrderTexts)
                    {
                        // Table entries are stripped to the compact form before comparing, so
                        // "153624" matches "1 5 3 6 2 4".
                        string firing = firingOrders.Replace(" ", "");
                        if (firing == firingOrder)
                        {
                            valid = true;
                            break;
                        }
                    }
                }
            }
            else
            {
                // The spaced form must have as many tokens as cylinders and equal a table entry
                // exactly. A doubled space adds an empty token, and a token count outside the
                // allowed set makes GetNumberOfCylinders throw.
                uint cylindersCount = GetNumberOfCylinders(firingOrder);
                if (cylindersCount == m_numberOfCylinders)
                {
                    // Now check if the firing order is matching any one
                    foreach (string firingOrders in m_firingOrderTexts)
                    {
                        if (firingOrders == firingOrder)
                        {
                            valid = true;
                            break;
                        }
                    }
                }
            }
            return valid;
        }

        /// <summary>
        /// Strips spaces, then requires one symbol per cylinder and as many plus as minus signs: "+
        /// + + - - -" gives 6 symbols, 3 of each, and is valid for six cylinders. The table is not
        /// consulted, so "+ - + -" passes for four cylinders although it is not listed. For an odd
        /// count, no string of plus and minus signs alone can pass.
        /// </summary>
        protected bool IsValidPolarity(string polarity)
        {
            bool valid = false;
            string dataWithoutSpace = polarity.Replace(" ", "");
            uint length = (uint)dataWithoutSpace.Length;
            if (length == m_numberOfCylinders)
            {
                int positivesCount = 0;
                int negativesCount = 0;
                for (int i = 0; i < polarity.Length; i++)
                {
                    if (polarity[i] == '+')
                    {
                        positivesCount++;
                    }
                    else if (polarity[i] == '-')
                    {
                        negativesCount++;
                    }
                }
                if (negativesCount == positivesCount)
                {
                    valid = true;
                }
            }

            return valid;
        }

        /// <summary>
        /// Each entry must use single spaces with no padding, because GetFiringOrderTexts selects
        /// by length and the validation and mapping code splits on single spaces. Entries come back
        /// in insertion order, and a compact order expands to the first entry whose stripped form
        /// equals it.
        /// </summary>
        protected void CreateFiringOrderTexts()
        {
            m_firingOrderTexts = new List<string>();
            if (m_firingOrderTexts != null)
            {
                m_firingOrderTexts.Add("1 2");

                m_firingOrderTexts.Add("1 2 3");

                m_firingOrderTexts.Add("1 3 4 2");
                m_firingOrderTexts.Add("1 3 2 4");
                m_firingOrderTexts.Add("1 4 3 2");
                m_firingOrderTexts.Add("1 2 4 3");
              
                m_firingOrderTexts.Add("1 2 4 5 3");

                m_firingOrderTexts.Add("1 5 3 6 2 4");
                m_firingOrderTexts.Add("1 2 3 4 5 6");
                m_firingOrderTexts.Add("1 4 2 5 3 6");
                m_firingOrderTexts.Add("1 6 5 4 3 2");
                m_firingOrderTexts.Add("1 6 3 5 2 4");
                m_firingOrderTexts.Add("1 6 2 4 3 5");
                m_firingOrderTexts.Add("1 4 5 2 3 6");

                m_firingOrderTexts.Add("1 8 4 3 6 5 7 2");
                m_firingOrderTexts.Add("1 5 6 3 4 2 7 8");
                m_firingOrderTexts.Add("1 5 4 2 6 3 7 8");
                m_firingOrderTexts.Add("1 3 7 2 6 5 4 8");
                m_firingOrderTexts.Add("1 5 4 8 6 3 7 2");
                m_firingOrderTexts.Add("1 6 2 5 8 3 7 4");
                m_firingOrderTexts.Add("1 2 7 8 4 5 6 3");
                m_firingOrderTexts.Add("1 8 7 2 6 5 4 3");
                m_firingOrderTexts.Add("1 8 7 3 6 5 4 2");
                m_firingOrderTexts.Add("8 4 3 6 5 7 2 1");

                m_firingOrderTexts.Add("1 2 3 4");

                m_firingOrderTexts.Add("1 2 3 4 5");

                m_firingOrderTexts.Add("1 2 3 4 5 6 7 8");

                m_firingOrderTexts.Add("1 3 2");

                m_firingOrderTexts.Add("1 2 3 4 5 6 7 8 9 10 11 12");

                m_firingOrderTexts.Add("1 6 3 2 5 4");
                m_firingOrderTexts.Add("1 7 5 11 3 9 6 12 2 8 4 10");
                m_firingOrderTexts.Add("1 8 4 2 6 3 7 5");
                m_firingOrderTexts.Add("1 2 7 3 4 5 6 8");
                m_firingOrderTexts.Add("1 4 3 6 2 5");
                m_firingOrderTexts.Add("1 10 9 4 3 6 5 8 7 2");
                m_firingOrderTexts.Add("1 2 3 5 4");
                m_firingOrderTexts.Add("1 6 2 5 3 4");
                m_firingOrderTexts.Add("1 12 5 8 3 10 6 7 2 11 4 9");
                m_firingOrderTexts.Add("1 6 5 10 2 7 3 8 4 9");
                m_firingOrderTexts.Add("1 2 3 4 5 6 7 8 9 10");
                m_firingOrderTexts.Add("1 9 5 12 3 8 6 10 2 7 4 11");
                m_firingOrderTexts.Add("1 5 3 7 4 8 2 6");
                m_firingOrderTexts.Add("1");
                m_firingOrderTexts.Add("1 3 5 4 2");
            }
        }

        /// <summary>
        /// Holds the polarity patterns for the even cylinder counts, each with as many plus as
        /// minus signs. Removing the trailing padding from the 10- and 12-cylinder entries would
        /// leave them at 19 and 23 characters, and GetPolarityOrderTexts would then return empty
        /// arrays for those counts.
        /// </summary>
        protected void CreatePolarityOrderTexts()
        {
            m_PolarityOrderTexts = new List<string>();
            if (m_PolarityOrderTexts != null)
            {
                m_PolarityOrderTexts.Add("+ -");                 //2 Cylinder
                m_PolarityOrderTexts.Add("- +");                 //2 Cylinder
                
                m_PolarityOrderTexts.Add("+ + - -");             // 4 Cylinder
                m_PolarityOrderTexts.Add("- - + +");             // 4 Cylinder
                m_PolarityOrderTexts.Add("+ - - +");             // 4 Cylinder
                m_PolarityOrderTexts.Add("- + + -");             // 4 Cylinder

                m_PolarityOrderTexts.Add("+ + + - - -");         // 6 Cylinder
                m_PolarityOrderTexts.Add("- + + + - -");         // 6 Cylinder
                m_PolarityOrderTexts.Add("- - + + + -");         // 6 Cylinder
                m_PolarityOrderTexts.Add("- - - + + +");         // 6 Cylinder
                m_PolarityOrderTexts.Add("+ - - - + +");         // 6 Cylinder
                m_PolarityOrderTexts.Add("+ + - - - +");         // 6 Cylinder

                m_PolarityOrderTexts.Add("+ + + + - - - -");     // 8 Cylinder
                m_PolarityOrderTexts.Add("- + + + + - - -");     // 8 Cylinder
                m_PolarityOrderTexts.Add("- - + + + + - -");     // 8 Cylinder
                m_PolarityOrderTexts.Add("- - - + + + + -");     // 8 Cylinder
                m_PolarityOrderTexts.Add("- - - - + + + +");     // 8 Cylinder
                m_PolarityOrderTexts.Add("+ - - - - + + +");     // 8 Cylinder
                m_PolarityOrderTexts.Add("+ + - - - - + +");     // 8 Cylinder
                m_PolarityOrderTexts.Add("+ + + - - - - +");     // 8 Cylinder
               
                m_PolarityOrderTexts.Add("+ + + + + - - - - - "); // 10 Cylinder
                m_PolarityOrderTexts.Add("- + + + + + - - - - "); // 10 Cylinder
                m_PolarityOrderTexts.Add("- - + + + + + - - - "); // 10 Cylinder
                m_PolarityOrderTexts.Add("- - - + + + + + - - "); // 10 Cylinder
                m_PolarityOrderTexts.Add("- - - - + + + + + - "); // 10 Cylinder
                m_PolarityOrderTexts.Add("- - - - - + + + + + "); // 10 Cylinder
                m_PolarityOrderTexts.Add("+ - - - - - + + + + "); // 10 Cylinder
                m_PolarityOrderTexts.Add("+ + - - - - - + + + "); // 10 Cylinder
                m_PolarityOrderTexts.Add("+ + + - - - - - + + "); // 10 Cylinder
                m_PolarityOrderTexts.Add("+ + + + - - - - - + "); // 10 Cylinder

                m_PolarityOrderTexts.Add("+ + + + + + - - - - - -   "); // 12 Cylinder
                m_PolarityOrderTexts.Add("- + + + + + + - - - - -   "); // 12 Cylinder
                m_PolarityOrderTexts.Add("- - + + + + + + - - - -   "); // 12 Cylinder
                m_PolarityOrderTexts.Add("- - - + + + + + + - - -   "); // 12 Cylinder
                m_PolarityOrderTexts.Add("- - - - + + + + + + - -   "); // 12 Cylinder
                m_PolarityOrderTexts.Add("- - - - - + + + + + + -   "); // 12 Cylinder
                m_PolarityOrderTexts.Add("- - - - - - + + + + + +   "); // 12 Cylinder
                m_PolarityOrderTexts.Add("+ - - - - - - + + + + +   "); // 12 Cylinder
                m_PolarityOrderTexts.Add("+ + - - - - - - + + + +   "); // 12 Cylinder
                m_PolarityOrderTexts.Add("+ + + - - - - - - + + +   "); // 12 Cylinder
                m_PolarityOrderTexts.Add("+ + + + - - - - - - + +   "); // 12 Cylinder
                m_PolarityOrderTexts.Add("+ + + + + - - - - - - +   "); // 12 Cylinder
            }
        }

        /// <summary>
        /// Gives the length of a spaced firing order for a cylinder count. It is 2n - 1 while every
        /// number has one digit, so 8 gives 15. After that each two-digit number adds one
        /// character: 10 gives 19 + 1 = 20, and 12 gives 23 + 3 = 26.
        /// </summary>
        protected uint GetStringLength(uint numberOfCylinders)
        {
            uint length = 0;
            switch (numberOfCylinders)
            {
                case 1:
                    length = 1;
                    break;

                case 2:
                    length = 3;
                    break;

                case 3:
                    length = 5;
                    break;

                case 4:
                    length = 7;
                    break;

                case 5:
                    length = 9;
                    break;

                case 6:
                    length = 11;
                    break;

                case 8:
                    length = 15;
                    break;

                case 10:
                    length = 20;
                    break;

                case 12:
                    length = 26;
                    break;

                default:
                    throw new Exception("Invalid number of cylinders");
            }
            return length;
        }

        /// <summary>
        /// Counts the tokens between single spaces and throws unless the count is an allowed
        /// cylinder count. "1 5 3 6 2 4" gives 6, a compact order gives 1, and a doubled or
        /// trailing space adds an empty token.
        /// </summary>
        protected uint GetNumberOfCylinders(string firingOrder)
        {
            uint noOfCylinders = 0;
            foreach (string cylinder in firingOrder.Split(new char[] { ' ' }))
            {
                noOfCylinders++;
            }
            switch (noOfCylinders)
            {
                case 1:
                case 2:
                case 3:
                case 4:
                case 5:
                case 6:
                case 8:
                case 10:
                case 12:
                    break;
                default:
                    throw new Exception("Invalid firing order");
            }
            return noOfCylinders;
        }

        /// <summary>
        /// Builds m_firingOrderCylinderIndex, whose slot at cylinder - 1 holds that cylinder's
        /// zero-based firing position. For "1 5 3 6 2 4" the map is 0, 4, 2, 5, 1, 3.
        /// </summary>
        protected void CalculateFiringOrderCylinderIndex()
        {
            string firingOrder = FiringOrder;
            // A compact order is expanded to its spaced built-in entry before splitting.
            if (firingOrder.IndexOf(' ') < 0)
            {
                foreach (string firingOrderText in m_firingOrderTexts)
                {
                    if (firingOrderText.Replace(" ", "") == firingOrder)
                    {
                        firingOrder = firingOrderText;
                        break;
                    }
                }
            }
            // If no table entry matches a compact string, it stays one token. The map then has
            // length 1, and the parsed number is out of range and skipped, leaving a single 0.
            string[] firingOrders = firingOrder.Split(new char[] { ' ' });
            m_firingOrderCylinderIndex = new uint[firingOrders.Length];
            for (uint i = 0; i < firingOrders.Length; ++i)
            {
                uint cylinder = 0;
                // A token that does not parse, or that is out of range, is skipped, so its slot
                // keeps the default 0 of the new array. A repeated cylinder keeps its later
                // position.
                if (UInt32.TryParse(firingOrders[i].Trim(), out cylinder))
                {
                    // Firing order has cylinder starting with 1
                    if (cylinder > 0 && cylinder <= m_firingOrderCylinderIndex.Length)
                    {
                        m_firingOrderCylinderIndex[cylinder - 1] = i;
                    }
                }
            }
        }


        /// <summary>
        /// Conventional offers both number-one triggers and no polarity; WasteSpark offers polarity
        /// and neither trigger; Direct offers only the plug trigger; Other offers the RPM factor
        /// but no cylinder count or firing order. Type is supported and stroke unsupported in all
        /// four rows. An undefined type throws before any flag is assigned.
        /// </summary>
        protected void SetSupportedAttributes()
        {           
            switch (m_type)
            {
                case Type.Conventional:
                    m_isSupportedType = true;
                    m_isSupportedNumberOfCylinders = true;
                    m_isSupportedFiringOrder = true;
                    m_isSupportedNumberOneTriggerCoil = true;
                    m_isSupportedNumberOneTriggerPlug = true;
                    m_isSupportedPolarity = false;
                    m_isSupportedRPMFactor = false;
                    m_isSupportesdEngineStroke = false;
                    break;
                
                case Type.WasteSpark:
                    m_isSupportedType = true;
                    m_isSupportedNumberOfCylinders = true;
                    m_isSupportedFiringOrder = true;
                    m_isSupportedNumberOneTriggerCoil = false;
                    m_isSupportedNumberOneTriggerPlug = false;
                    m_isSupportedPolarity = true;
                    m_isSupportedRPMFactor = false;
                    m_isSupportesdEngineStroke = false;
                    break;

                case Type.Direct:
                    m_isSupportedType = true;
                    m_isSupportedNumberOfCylinders = true;
                    m_isSupportedFiringOrder = true;
                    m_isSupportedNumberOneTriggerCoil = false;
                    m_isSupportedNumberOneTriggerPlug = true;
                    m_isSupportedPolarity = false;
                    m_isSupportedRPMFactor = false;
                    m_isSupportesdEngineStroke = false;
                    break;
                
                case Type.Other:
                    m_isSupportedType = true;
                    m_isSupportedNumberOfCylinders = false;
                    m_isSupportedFiringOrder = false;
                    m_isSupportedNumberOneTriggerCoil = false;
                    m_isSupportedNumberOneTriggerPlug = false;
                    m_isSupportedPolarity = false;
                    m_isSupportedRPMFactor = true;
                    m_isSupportesdEngineStroke = false;
                    break;
                
                default:
                    throw new Exception("Invalid ignition type");
            }
        }

        #endregion

        #region Private Variables

        private Type m_type;
        private uint m_numberOfCylinders;
        /// <summary>
        /// Holds the firing order in whichever form was accepted, spaced or compact, so any code
        /// that splits it must handle the compact form as CalculateFiringOrderCylinderIndex does.
        /// </summary>
        private string m_firingOrder;
        private Number1Trigger m_numberOneTrigger;
        /// <summary>
        /// May be empty, because the Polarity setter stores an empty string without validation.
        /// </summary>
        private string m_polarity;
        private RPM_Factor m_rpmFactor;
        private Engine_Stroke m_engineStroke;
        /// <summary>
        /// The built-in tables are created by the parameterless constructor and copied into new
        /// lists by the copy constructor; validation and both text getters read them.
        /// </summary>
        private List<string> m_firingOrderTexts;
        private List<string> m_PolarityOrderTexts;

        /// <summary>
        /// All eight are switched together by SetAttibuteVisibility.
        /// </summary>
        private bool m_isModifiableType;
        private bool m_isModifiableNumberOfCylinders;
        private bool m_isModifiableFiringOrder;
        private bool m_isModifiableNumberOneTriggerCoil;
        private bool m_isModifiableNumberOneTriggerPlug;
        private bool m_isModifiablePolarity;
        private bool m_isModifiableRPMFactor;
        private bool m_isModifiableEngineStroke;

        //supported attribute
        private bool m_isSupportedType;
        private bool m_isSupportedNumberOfCylinders;
        private bool m_isSupportedFiringOrder;
        private bool m_isSupportedNumberOneTriggerCoil;
        private bool m_isSupportedNumberOneTriggerPlug;
        private bool m_isSupportedPolarity;
        private bool m_isSupportedRPMFactor;
        private bool m_isSupportesdEngineStroke;

        /// <summary>
        /// Indexed by cylinder number minus one and holds firing positions. It is rebuilt in both
        /// constructors and after every accepted firing order.
        /// </summary>
        private uint[] m_firingOrderCylinderIndex;
        #endregion
    }
}
