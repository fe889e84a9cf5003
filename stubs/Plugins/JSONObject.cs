// Stand-in for the JSONObject plug-in (global namespace): parses JSON with System.Text.Json into the members the game reads.
using System.Collections.Generic;
using System.Text.Json;

public class JSONObject
{
    /// <summary>The elements of an array or the values of an object, in order; empty for other values.</summary>
    public List<JSONObject> list = new List<JSONObject>();

    readonly JsonElement element_;

    public JSONObject(string str) : this(JsonSerializer.Deserialize<JsonElement>(str)) { }

    JSONObject(JsonElement element)
    {
        element_ = element;
        if (element.ValueKind == JsonValueKind.Array)
        {
            foreach (var item in element.EnumerateArray())
                list.Add(new JSONObject(item));
        }
        else if (element.ValueKind == JsonValueKind.Object)
        {
            foreach (var property in element.EnumerateObject())
                list.Add(new JSONObject(property.Value));
        }
    }

    /// <summary>Leaves field unchanged unless this object has a number named name.</summary>
    public void GetField(ref int field, string name)
    {
        if (TryGetNumber(name, out double n))
            field = (int)n;
    }

    public void GetField(ref float field, string name)
    {
        if (TryGetNumber(name, out double n))
            field = (float)n;
    }

    bool TryGetNumber(string name, out double n)
    {
        n = 0;
        return element_.ValueKind == JsonValueKind.Object && element_.TryGetProperty(name, out var value)
            && value.ValueKind == JsonValueKind.Number && value.TryGetDouble(out n);
    }
}
