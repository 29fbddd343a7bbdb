// Makers' framework: the conditions a session search puts on session properties.
namespace Lorrevia.Game.Network
{
    /// <summary>
    /// A condition on one session property slot.
    /// </summary>
    public class FindCondition
    {
        public enum Conditions
        {
            /// <summary>The slot holds the value.</summary>
            Equals = 0,
        }

        private readonly int value;
        private readonly Conditions condition;

        public FindCondition(int value, Conditions condition)
        {
            this.value = value;
            this.condition = condition;
        }

        public int Value
        {
            get { return value; }
        }

        public Conditions Condition
        {
            get { return condition; }
        }

        /// <summary>
        /// Whether a slot value meets the condition; an unset slot meets none.
        /// </summary>
        public bool Matches(int? slot)
        {
            if (!slot.HasValue)
            {
                return false;
            }

            switch (condition)
            {
                case Conditions.Equals:
                    return slot.Value == value;
                default:
                    return false;
            }
        }
    }

    /// <summary>
    /// Conditions of a search by session property slot (as many slots as sessions have); a slot
    /// without one matches anything.
    /// </summary>
    public class SessionFindProperties
    {
        public const int SlotCount = 8;

        private readonly FindCondition[] conditions = new FindCondition[SlotCount];

        /// <summary>
        /// The condition on the slot, or null. Out-of-range slots read null and can't be set.
        /// </summary>
        public FindCondition this[int index]
        {
            get
            {
                return index >= 0 && index < conditions.Length ? conditions[index] : null;
            }
            set
            {
                if (index < 0 || index >= conditions.Length)
                {
                    throw new System.ArgumentOutOfRangeException("index");
                }

                conditions[index] = value;
            }
        }

        /// <summary>
        /// Whether session properties meet every condition.
        /// </summary>
        public bool Matches(ISessionProperties properties)
        {
            for (int i = 0; i < conditions.Length; i++)
            {
                if (conditions[i] != null && (properties == null || !conditions[i].Matches(properties[i])))
                {
                    return false;
                }
            }

            return true;
        }
    }
}
