/*
 * Immutable price made of four long currency amounts: soft, hard, chips and gold chips. Free has
 * every amount at zero. Unary minus flips the sign of each amount, so -new Price(soft: 5) has Soft
 * -5; this gives a charge or refund. Equality compares all four amounts.
 */
namespace Data.Purchases
{
	public struct Price
	{
		public static readonly Price Free = new Price(0, 0, 0, 0);

		public readonly long Soft;
		public readonly long Hard;
		public readonly long Chips;
		public readonly long GoldChips;

		public Price(long soft = 0, long hard = 0, long chips = 0, long goldChips = 0)
		{
			Soft = soft;
			Hard = hard;
			Chips = chips;
			GoldChips = goldChips;
		}

		public static Price operator -(Price price)
		{
			return new Price(-price.Soft, -price.Hard, -price.Chips, -price.GoldChips);
		}

		public bool Equals(Price other)
		{
			return Soft == other.Soft && Hard == other.Hard && Chips == other.Chips && GoldChips == other.GoldChips;
		}

		public override bool Equals(object obj)
		{
			if (ReferenceEquals(null, obj)) return false;
			return obj is Price && Equals((Price) obj);
		}

		public override int GetHashCode()
		{
			// Each step multiplies by 397 and XORs in the next field. unchecked lets overflow wrap
			// instead of throwing.
			unchecked
			{
				int hashCode = Soft.GetHashCode();
				hashCode = (hashCode * 397) ^ Hard.GetHashCode();
				hashCode = (hashCode * 397) ^ Chips.GetHashCode();
				hashCode = (hashCode * 397) ^ GoldChips.GetHashCode();
				return hashCode;
			}
		}
	}
}
