/*
 * Immutable friend record serialized to JSON under the short keys n and r; Clone builds a new
 * instance with the same nickname and rating.
 */
using System;
using Newtonsoft.Json;

public class FriendData : ICloneable
{
    // ReSharper disable once NotAccessedField.Global
    [JsonProperty("n")] public readonly string Nickname;
    [JsonProperty("r")] public readonly int Rating;

    public FriendData(string nickname, int rating)
    {
        Rating = rating;
        Nickname = nickname;
    }

    public object Clone()
    {
        return new FriendData(Nickname, Rating);
    }
}
