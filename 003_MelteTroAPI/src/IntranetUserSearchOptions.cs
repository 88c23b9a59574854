/*
 * Selects which name fields a user search matches, using bit values that can be combined.
 */
namespace MelteTro.API
{
	[System.Flags]
	public enum IntranetUserSearchOptions : int
	{
        //Starting value reserved for flagging errors
        GivenName = 1,
        Surname = 2,
        Username = 4,
        /// <summary>
        /// 7 is 1 + 2 + 4, so it selects all three single fields.
        /// </summary>
        GivenNameSurnameAndUsername = 7,        // All the above
        GivenNameAndSurnameInclusive = 8,
	}
}
