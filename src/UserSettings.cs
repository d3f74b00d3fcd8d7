/*
 * Holds the player's chosen difficulty and converts it to and from a JSON hashtable, where it is
 * stored as an integer under the key "usd".
 */
using System.Collections;

public class UserSettings
{
    public enum DIFFICULTY
    {
        NOVICE = 0,
        EASY,
        MEDIUM,
        HARD,
        EXPERT,
    }

    private const string DIFFICULTY_TAG = "usd";

    private DIFFICULTY _difficulty = DIFFICULTY.MEDIUM;

    //----------------------------------------
    public UserSettings()
    {
    }

    //----------------------------------------
    public UserSettings( string data ) : this( EB.JSON.Parse( data ) as Hashtable )
    {
    }

    //----------------------------------------
    public UserSettings( Hashtable obj )
    {
        // A missing key gives 0, which is NOVICE, not the field's MEDIUM default. The stored
        // integer is cast to the enum as it stands.
        _difficulty = (DIFFICULTY)EB.Dot.Integer( DIFFICULTY_TAG, obj, 0 );
    }

    //----------------------------------------
    public DIFFICULTY Difficulty
    {
        get { return _difficulty; }
        set { _difficulty = value; }
    }

    //----------------------------------------
    public Hashtable ToHashtable()
    {
        Hashtable table = new Hashtable();
        // The value is stored as an int so that the Hashtable constructor reads it back through
        // the same tag.
        table[DIFFICULTY_TAG] = (int)_difficulty;
        return table;
    }

    //----------------------------------------
    public string ToJson()
    {
        // The output is the same one-key table, serialized to text that the string constructor can
        // parse.
        return EB.JSON.Stringify( ToHashtable() );
    }
}
