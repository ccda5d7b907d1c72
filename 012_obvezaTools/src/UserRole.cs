namespace obveza.Tools
{
    /// <summary>
    /// Role of a workstation user, stored in the user record as its number.
    /// </summary>
    public enum UserRole
    {
        None = 0,
        Undefined = 1,
        Guest = 2,
        Operator = 3,
        Administrator = 4,
        AuthorizedBeltatraJournalEditor = 5,
        Test = 6,
        TestBeltatra = 7
    }
}
