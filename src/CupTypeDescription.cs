/*
 * Describes a cup type by its name, its named variants and an asset bundle package name. ToString
 * prints the name followed by the variant names, since each variant's ToString returns its name.
 */
using System.Collections.Generic;
using System.Text;

public class CupTypeDescription
{
	public string name;
	public List<Variant> variants;
	public string assetBundlePackageName;

	public CupTypeDescription()
	{
	}

	public override string ToString()
	{
		StringBuilder sb = new StringBuilder();
		sb.Append(name);
		sb.Append(", Variants: ");
		sb.Append(ListExtensions.Log(variants));

		return sb.ToString();
	}

	public class Variant
	{
		public string name;

		public Variant(string name)
		{
			this.name = name;
		}

		public override string ToString()
		{
			return name;
		}
	}
}
