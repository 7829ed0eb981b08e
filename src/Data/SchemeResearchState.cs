/*
 * Immutable snapshot of a scheme research: whether it is done, and how many schemes are held and
 * needed. Example: required 0 makes it free, and current 5 with required 5 is enough.
 */
namespace Data
{
	public struct SchemeResearchState
	{
		public bool IsResearched { get; }

		public long CurrentSchemes { get; }

		public long RequiredSchemes { get; }

		public bool IsFree => RequiredSchemes == 0;

		public bool IsFreeOrResearched => IsFree || IsResearched;

		public bool IsEnough => CurrentSchemes >= RequiredSchemes;

		public SchemeResearchState(bool isResearched, long currentSchemes, long requiredSchemes)
		{
			IsResearched = isResearched;
			CurrentSchemes = currentSchemes;
			RequiredSchemes = requiredSchemes;
		}
	}
}
