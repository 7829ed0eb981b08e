/*
 * Immutable grid cell record that holds integer coordinates and a module string. Json.NET maps
 * them to the short keys x, y and m. Equality covers all three fields.
 */
using Newtonsoft.Json;

public class CellData {
    [JsonProperty("x")] public int X { get; }
    [JsonProperty("y")] public int Y { get; }

    [JsonProperty("m")] public string Module { get; }

    public CellData(int x, int y, string module) {
        X = x;
        Y = y;
        Module = module;
    }

    protected bool Equals(CellData other) {
        return X == other.X && Y == other.Y && string.Equals(Module, other.Module);
    }

    public override bool Equals(object obj) {
        if (ReferenceEquals(null, obj))
            return false;
        if (ReferenceEquals(this, obj))
            return true;
        if (obj.GetType() != GetType())
            return false;
        return Equals((CellData) obj);
    }

    public override int GetHashCode() {
        unchecked {
            int hashCode = X;
            hashCode = (hashCode * 397) ^ Y;
            // A null Module hashes as 0, and string.Equals treats two nulls as equal, so cells at
            // the same spot with null modules match.
            hashCode = (hashCode * 397) ^ (Module != null ? Module.GetHashCode() : 0);
            return hashCode;
        }
    }
}
