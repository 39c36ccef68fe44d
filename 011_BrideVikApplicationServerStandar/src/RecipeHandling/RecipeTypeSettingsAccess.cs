/*
 * Gives one recipe type scoped access to the settings held by the recipe manager context, filling
 * in the type name on every call. Getters only read. Each setter writes through the context and
 * then raises SettingsChanged, so listeners hear of a change only after the write has returned
 * without throwing.
 */
using System;

namespace BrideVik.ApplicationServer.Standard.RecipeHandling
{
	public class RecipeTypeSettingsAccess
	{
		public event EventHandler SettingsChanged;

		private readonly IRecipeManagerContext m_RecipeManagerContext;

		private readonly string m_RecipeTypeName;

		internal RecipeTypeSettingsAccess(IRecipeManagerContext recipeManagerContext, string recipeTypeName)
		{
			m_RecipeManagerContext = recipeManagerContext;
			m_RecipeTypeName = recipeTypeName;
		}

		public string GetRecipeTypeValueOrDefault(string key, string defaultValue)
		{
			return m_RecipeManagerContext.GetRecipeTypeValueOrDefault(m_RecipeTypeName, key, defaultValue);
		}

		public string GetRcipeTypeFolderValueOrDefault(string recipeFolder, string key, string defaultValue)
		{
			return m_RecipeManagerContext.GetRcipeTypeFolderValueOrDefault(m_RecipeTypeName, recipeFolder, key, defaultValue);
		}

		public void SetRecipeTypeValue(string key, string newValue)
		{
			m_RecipeManagerContext.SetRecipeTypeValue(m_RecipeTypeName, key, newValue);

			// Raised for every set call, even if the new value equals the old one.
			SettingsChanged?.Invoke(this, EventArgs.Empty);
		}

		public void SetRecipeTypeFolderValue(string recipeFolder, string key, string newValue)
		{
			m_RecipeManagerContext.SetRecipeTypeFolderValue(m_RecipeTypeName, recipeFolder, key, newValue);

			SettingsChanged?.Invoke(this, EventArgs.Empty);
		}
	}
}
