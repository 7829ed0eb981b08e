/*
 * Plain data row for a leaderboard: rank, rating and name.
 */
namespace Data 
{
	public class LeaderBoardItem 
	{
		public int rank;
		public int rating;
		public string name;
	}
}
