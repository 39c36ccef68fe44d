/*
 * Holds the configuration and services for one recipe type, and checks incoming dataset parameters
 * against that type's definition. The constructor copies the type's name, version and flags from
 * RecipeTypeData, then builds a RecipeTypeSettingsAccess and a RecipeInfoProvider from the shared
 * recipe manager context. BasePath and DiagnosisAccess are read live from that context rather than
 * stored. Dispose releases the RecipeInfoProvider.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BrideVik.ApplicationServer.Interfaces;
using BrideVik.ApplicationServer.Standard.Annotations;
using BrideVik.ApplicationServer.Standard.Diagnosis;

namespace BrideVik.ApplicationServer.Standard.RecipeHandling
{
	class RecipeTypeContext : IRecipeTypeContext
	{
		private readonly IRecipeManagerContext m_RecipeManagerContext;

		readonly RecipeTypeData m_RecipeTypeData;

		public string BasePath => m_RecipeManagerContext.RecipesDatasetsDirectory;
		public bool EnableDatasetVersioning { get; }
		public bool EnableDatasetFolderManagement { get; }
		public bool EnableDatasetDescription { get; }
		public bool SaveAdjustedDataset { get; }
		public string RecipeType { get; }
		public string RecipeTypeVersion { get; }
		public IRecipeOnlinePointAccess OnlineAccess { get; }
		public IRecipeDatasetUpgrader DatasetUpgrader { get; }
		public IDiagnosisAccess DiagnosisAccess => m_RecipeManagerContext.DiagnosisAccess;

		public RecipeInfoProvider RecipeInfoProvider { get; }

		public RecipeTypeSettingsAccess Settings { get; }

		public RecipeTypeContext([NotNull] RecipeTypeData recipeTypeData, [NotNull] IRecipeOnlinePointAccess recipeDataPointAccess, [NotNull] IRecipeDatasetUpgrader recipeDatasetUpgrader, [NotNull] IRecipeManagerContext recipeManagerContext)
		{
			// This check runs before any field is set, so a null online access fails before the
			// other arguments are looked at.
			if (recipeDataPointAccess == null) throw new ArgumentNullException(nameof(recipeDataPointAccess));

			m_RecipeTypeData = recipeTypeData ?? throw new ArgumentNullException(nameof(recipeTypeData));
			RecipeType = m_RecipeTypeData.Name;
			RecipeTypeVersion = m_RecipeTypeData.Version;
			EnableDatasetVersioning = m_RecipeTypeData.EnableDatasetVersioning;
			EnableDatasetFolderManagement = m_RecipeTypeData.EnableDatasetDescription;
			EnableDatasetDescription = m_RecipeTypeData.EnableDatasetDescription;
			SaveAdjustedDataset = m_RecipeTypeData.SaveAdjustedParameters;
			OnlineAccess = recipeDataPointAccess;

			m_RecipeManagerContext = recipeManagerContext ?? throw new ArgumentNullException(nameof(recipeManagerContext));

			DatasetUpgrader = recipeDatasetUpgrader ?? throw new ArgumentNullException(nameof(recipeDatasetUpgrader));

			// These two lines must follow the assignment of m_RecipeManagerContext, because both
			// the settings object and BasePath read it.
			Settings = new RecipeTypeSettingsAccess(m_RecipeManagerContext, RecipeType);
			RecipeInfoProvider = new RecipeInfoProvider(BasePath, m_RecipeTypeData.Name, Settings, recipeManagerContext.DiagnosisAccess);
		}

		public void Dispose()
		{
			RecipeInfoProvider.Dispose();
		}

		/// <summary>
		/// Returns (true, null) on success; otherwise (false, reason) for the first mismatch found.
		/// Groups are matched to the type's groups by position, not by name lookup. A step may
		/// leave out parameters, since only unknown names are rejected. Example: a Fixed group with
		/// StepCount 3 and a dataset with 4 steps fails at the fixed-count check; a non-fixed group
		/// with StepCount 3 and 4 steps passes that check and fails with "Too many steps" at j = 3.
		/// </summary>
		public Tuple<bool, string> AreParametersValid([NotNull] RecipeDatasetParametersData parametersData)
		{
			if (parametersData == null) throw new ArgumentNullException(nameof(parametersData));

			if (parametersData.ParameterGroups == null)
				return new Tuple<bool, string>(false, "No parameter groups available");

			if (parametersData.ParameterGroups.Length != m_RecipeTypeData.ParameterGroups.Length)
				return new Tuple<bool, string>(false, "Parameter groups are not matching");

			for (int i = 0; i < parametersData.ParameterGroups.Length; i++)
			{
				var recipeTypeGroupData = m_RecipeTypeData.ParameterGroups[i];
				// Built once per group so each step's parameter names are checked by set lookup.
				var parameterNames = new HashSet<string>(recipeTypeGroupData.Parameters.Select(a => a.Name).ToArray());

				var group = parametersData.ParameterGroups[i];
				if (recipeTypeGroupData.Name != group.GroupName)
					return new Tuple<bool, string>(false, "Group name not matching");


				if (group.Steps == null)
					return new Tuple<bool, string>(false, "Missing steps");

				if (recipeTypeGroupData.StepType == RecipeTypeStepType.Fixed &&
					recipeTypeGroupData.StepCount != group.Steps.Length)
				{
					return new Tuple<bool, string>(
						false,
						"Fixed steps group but invalid number of steps in dataset");
				}

				for (int j = 0; j < group.Steps.Length; j++)
				{
					var step = group.Steps[j];

					// Steps must be numbered 0, 1, 2, … in array order; a gap or a reordering
					// fails here.
					if (step.StepIndex != j)
						return new Tuple<bool, string>(false, "StepIndex not correct");

					if (j >= recipeTypeGroupData.StepCount)
						return new Tuple<bool, string>(false, "Too many steps");

					foreach (var paramData in step.Parameters)
					{
						if (!parameterNames.Contains(paramData.Name))
							return new Tuple<bool, string>(false, "Unknown parameter " + paramData.Name);
					}
				}
			}

			return new Tuple<bool, string>(true, null);
		}
	}
}
