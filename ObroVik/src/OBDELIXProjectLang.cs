namespace ObroVik
{
    /// <summary>
    /// The languages a project can be written in. The value is kept in the user's settings as an
    /// int, so CSharp stays 0. Chrome and Oxygene are two names for the same language.
    /// </summary>
    internal enum OBDELIXProjectLang
    {
        CSharp = 0,
        VB = 1,
        CPP = 2,
        JSharp = 3,
        Chrome = 4,
        Oxygene = Chrome
    }
}
