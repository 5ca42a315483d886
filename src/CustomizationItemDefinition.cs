/*
 * Adds a default-item flag and a minimum level to item definitions.
 */
using Lorrevia.Utils;
using Newtonsoft.Json.Linq;

public class CustomizationItemDefinition : ItemDefinition
{
	public bool IsDefault;

	public int RequiredLevel = 1;
}
