// A variable whose changes are reacted to. Its one caller (Human.cs) only names it, in a using alias, and uses no
// member of it, so it has none.
public class ReactedVariable<T>
{
}
