namespace Ellemex.Framework.Policy
{
	/// <summary>
	/// Branding of the application, as the licence gives it
	/// </summary>
	public enum Branding
	{
		Branding_Unknown,
		Branding_Ellemex,
		Branding_Corel,
		Branding_Staples,
		Branding_Ascom,
	}

	/// <summary>
	/// Flavour of the application, from the licence's sub-brand
	/// </summary>
	public enum ApplicationFlavour
	{
		ApplicationFlavour_Standard,
		ApplicationFlavour_Express,
		ApplicationFlavour_Premium,
		ApplicationFlavour_Pro,
	}
}
