/*
 * Brings a recipe dataset's parameter tree into line with its recipe type definition. Upgrade
 * matches the dataset's groups to the type's groups by name, adds any that are missing and drops
 * any the type no longer lists. UpgradeGroup then trims or pads each group's steps, and
 * UpgradeStep adds or drops parameters to match. Each level reports Upgraded if it or a level
 * below changed something, and the new arrays are written back into the passed objects.
 */
using System.Collections.Generic;
using System.Linq;

using BrideVik.ApplicationServer.Standard.Annotations;
using BrideVik.ApplicationServer.Interfaces;


namespace BrideVik.ApplicationServer.Standard.RecipeHandling
{
	internal sealed class RecipeDatasetUpgrader : IRecipeDatasetUpgrader
	{
		private readonly RecipeTypeData m_RecipeTypeData;

		public RecipeDatasetUpgrader([NotNull] RecipeTypeData recipeTypeData)
		{
			m_RecipeTypeData = recipeTypeData ?? throw new System.ArgumentNullException(nameof(recipeTypeData));
		}

		public DatasetUpgradeResultType Upgrade(RecipeDatasetParametersData datasetParametersData)
		{
			DatasetUpgradeResultType result = DatasetUpgradeResultType.NotRequired;

			// Null group arrays count as empty, so a type with no groups removes every group from
			// the dataset.
			var typeGroupList = (m_RecipeTypeData.ParameterGroups ?? new RecipeTypeGroupData[0]).ToList();
			var datasetGroupList = (datasetParametersData.ParameterGroups ?? new RecipeDatasetGroupData[0]).ToList();

			// recipe groups
			foreach (var typeGroup in typeGroupList)
			{
				// Matching is by name only. If the dataset has two groups with the same name, only
				// the first is upgraded, and the removal pass keeps both because the name still
				// exists in the type.
				RecipeDatasetGroupData datasetGroup = datasetGroupList.FirstOrDefault(a => a.GroupName == typeGroup.Name);
				if (datasetGroup == null)
				{
					datasetGroup = AddDatasetGroup(typeGroup);
					datasetGroupList.Add(datasetGroup);
					result = DatasetUpgradeResultType.Upgraded;
				}

				// Newly added groups also go through UpgradeGroup, which fills in their steps and
				// parameters.
				if (UpgradeGroup(typeGroup, datasetGroup) != DatasetUpgradeResultType.NotRequired)
					result = DatasetUpgradeResultType.Upgraded;
			}

			// dataset group removed?
			var datasetGroups = datasetGroupList.ToArray();
			// Loops over an array copy because removing from the list while enumerating it would
			// throw.
			foreach (var datasetGroup in datasetGroups)
			{
				if (typeGroupList.FirstOrDefault(a => a.Name == datasetGroup.GroupName) == null)
				{
					datasetGroupList.Remove(datasetGroup);
					result = DatasetUpgradeResultType.Upgraded;
				}
			}

			datasetParametersData.ParameterGroups = datasetGroupList.ToArray();
			return result;
		}

		private DatasetUpgradeResultType UpgradeGroup(RecipeTypeGroupData typeGroup, RecipeDatasetGroupData datasetGroup)
		{
			DatasetUpgradeResultType result = DatasetUpgradeResultType.NotRequired;

			var stepList = (datasetGroup.Steps ?? new RecipeDatasetStepData[0]).ToList();
			
			// #step count smaller? -> remove steps.
			if (typeGroup.StepCount < stepList.Count)
			{
				// Keeps the first StepCount steps in list order; for example, five steps with
				// StepCount 3 keeps the first three.
				stepList = stepList.Take(typeGroup.StepCount).ToList();
				result = DatasetUpgradeResultType.Upgraded;
			}

			// #steps var
			if (typeGroup.StepType == RecipeTypeStepType.Var && typeGroup.StepCount > stepList.Count)
			{
				// Padding happens only for Var step types; for example, two steps with StepCount 4
				// adds steps with StepIndex 2 and 3.
				int count = typeGroup.StepCount - stepList.Count;
				// add steps with index

				int stepIndex = stepList.Count;
				for (int i = 0; i < count; i++)
				{
					stepList.Add(AddDatasetStep(stepIndex));
					stepIndex++;
				}
			}

			// force steps if empty
			if (stepList.Count == 0)
			{
				// A group always ends with at least one step, at index 0, even when StepCount is
				// 0.
				stepList.Add(AddDatasetStep());
				result = DatasetUpgradeResultType.Upgraded;
			}

			foreach (var step in stepList)
			{
				if (UpgradeStep(step, typeGroup) != DatasetUpgradeResultType.NotRequired)
					result = DatasetUpgradeResultType.Upgraded;
			}


			datasetGroup.Steps = stepList.ToArray();
			return result;
		}

		private DatasetUpgradeResultType UpgradeStep(RecipeDatasetStepData step, RecipeTypeGroupData typeGroup)
		{
			DatasetUpgradeResultType result = DatasetUpgradeResultType.NotRequired;

			var datasetParameters = (step.Parameters ?? new RecipeDatasetParameterData[0]).ToList();
			var typeParameters = typeGroup.Parameters ?? new RecipeTypeParameterData[0];


			foreach (var typeParameter in typeParameters)
			{
				// new parameter? add
				if (datasetParameters.FirstOrDefault(a => a.Name == typeParameter.Name) == null)
				{
					// A new parameter takes the type's default value.
					datasetParameters.Add(new RecipeDatasetParameterData { Name = typeParameter.Name, Value = typeParameter.DefaultValue});
					result = DatasetUpgradeResultType.Upgraded;
				}
			}

			var datasetParameterArray = datasetParameters.ToArray();
			// Loops over an array copy so the list can be changed inside the loop.
			foreach(var datasetParameter in datasetParameterArray)
			{
				// parameter removed? remove
				if (typeParameters.FirstOrDefault(a => a.Name == datasetParameter.Name) == null)
				{
					datasetParameters.Remove(datasetParameter);
					result = DatasetUpgradeResultType.Upgraded;
				}
			}

			step.Parameters = datasetParameters.ToArray();
			return result;
		}

		private RecipeDatasetStepData AddDatasetStep(int stepIndex = 0)
		{
			return
				new RecipeDatasetStepData
				{
					StepIndex = stepIndex,
					Parameters = new RecipeDatasetParameterData[0]
				};
		}

		private RecipeDatasetGroupData AddDatasetGroup(RecipeTypeGroupData typeGroup)
		{
			return
				new RecipeDatasetGroupData
				{
					GroupName = typeGroup.Name,
				};
		}


	}

}
