/*
 * Name/value option row; Get finds an option by name and converts its string value.
 */
using System.Collections.Generic;

public class BaseOption : BaseData {
    public string name;
    public string value;

    protected static T Get<T, V>(string name, System.Collections.Generic.Dictionary<string, V> from) where V: BaseOption {
        return Util.ConvertGeneric<T>(from[name].value);
    }
}
