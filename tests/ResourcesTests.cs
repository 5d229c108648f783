/*
 * Reads every static non-public string property of the resources class by reflection, fails on any
 * null or empty one, and pins their count at 190.
 */
using System.Reflection;
using Xunit;

public class ResourcesTests
{
	[Fact]
	public void EveryStringHasText()
	{
		PropertyInfo[] properties = typeof(XPSUILang.Properties.Resources).GetProperties(BindingFlags.Static | BindingFlags.NonPublic);
		int strings = 0;
		foreach (PropertyInfo property in properties)
		{
			if (property.PropertyType == typeof(string))
			{
				Assert.False(string.IsNullOrEmpty((string)property.GetValue(null)), property.Name);
				strings++;
			}
		}
		Assert.Equal(190, strings);
	}
}
