namespace ObroVik.IE.Wizard
{
    /// <summary>The kinds of project the new-project wizard creates.</summary>
    internal enum OBDELIXNewProjectType
    {
        IEBar,
        IEToolBand,
        IEModule,
        IEBrokerApp,
        IECommand
    }

    /// <summary>The oldest Internet Explorer the project targets; it chooses the interop set.</summary>
    internal enum MinimumInteropsVersion
    {
        IE6,
        IE7,
        IE8,
        IE9,
        IE10,
        IE11
    }
}
