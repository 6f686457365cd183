/// <summary>
/// A one-shot boolean: Set raises it, and Read returns true once and clears it, so repeated Sets
/// before a Read count once.
/// </summary>
public struct Flag
{
    public Flag(bool isSet = false) => _value = isSet;
    private bool _value;

    public void Set() => _value = true;
    
    public bool Read() 
    {
        if (_value)
        {
            _value = false;
            return true;
        }
        else return false;
    }

    public void Reset() => _value = false;
}
