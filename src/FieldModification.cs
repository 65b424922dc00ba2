// a value to put in a field of a component (see Util.ModifyValues)
public class FieldModification {
	public string component;
	public string field;
	public string value;
}
