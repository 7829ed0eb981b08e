/*
 * Event carrying opponent data, a reroll price and a rating; the string constructor deserializes
 * JSON into OpponentData and chains to the main constructor, with price and rating defaulting to
 * zero.
 */
using Data;
using Serializer;

public class EnemyShipLoaded : EventManager.IEvent
{
    public EnemyShipLoaded(string enemyJson, int rerollPrice = 0, int rating = 0) : this(CustomSerializer.Deserialize<OpponentData>(enemyJson), rerollPrice, rating) { }
    
    public EnemyShipLoaded(OpponentData enemyData, int rerollPrice, int rating)
    {
        EnemyData = enemyData;
        RerollPrice = rerollPrice;
        Rating = rating;
    }

    public OpponentData EnemyData { get; }
    public int RerollPrice { get; }
    public int Rating { get; }
}
