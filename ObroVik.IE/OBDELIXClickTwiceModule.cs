using System.ComponentModel;

namespace ObroVik.Deployment
{
	/// <summary>
	/// The base class of a ClickTwice module: the publisher and the publish dialog accept as
	/// custom action only a public class of the chosen assembly that derives from it.
	/// </summary>
	public class OBDELIXClickTwiceModule : Component { }
}
