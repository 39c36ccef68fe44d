/*
 * Converts recipe datasets between an in-memory tree and an XML file nested as Recipe, Groups,
 * Group, Steps, Step, Parameters and Parameter, with header attributes on the root.
 * ReadDatasetFile loads the whole document, builds the tree and hands its parameters to an
 * upgrader before returning. SaveDatasetFile writes the same layout back through the private
 * Add*Element helpers. ReadRecipeDatasetFileInfo instead streams only the root attributes and
 * takes the name and version from the file name. Timestamps are UTC in memory but stored as local
 * wall-clock text, so reading and writing convert in opposite directions.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml;
using BrideVik.ApplicationServer.Interfaces;
using BrideVik.ApplicationServer.Standard.Annotations;

namespace BrideVik.ApplicationServer.Standard.RecipeHandling
{
    internal static class DatasetFileHandler
    {
        /// <summary>
        /// Element names are capitalized and attribute names are camelCase. The writer and both
        /// readers use these same constants, so changing a value here changes both what is emitted
        /// and what is looked for.
        /// </summary>
        private static class XmlConstants
        {
            public const string Recipe = "Recipe";
            public const string RecipeType = "recipeType";
            public const string RecipeTypeVersion = "recipeTypeVersion";
            public const string Description = "description";
            public const string Comment = "comment";
            public const string CreatedOn = "createdOn";
            public const string CreatedBy = "createdBy";
            public const string ModifiedOn = "modifiedOn";
            public const string ModifiedBy = "modifiedBy";
            public const string Groups = "Groups";
            public const string Group = "Group";
            public const string Name = "name";
            public const string Steps = "Steps";
            public const string Step = "Step";
            public const string StepIndex = "stepIndex";
            public const string Parameters = "Parameters";
            public const string Parameter = "Parameter";
            public const string Value = "value";
            public const string IsAdjustable = "isAdjustable";
            public const string Minimum = "minimum";
            public const string Maximum = "maximum";
            public const string HasAdjustedValue = "hasAdjustedValue";
            public const string AdjustedValue = "adjustedValue";
        }

		/// <summary>
		/// Builds the full dataset from the file, then passes its parameter tree to the upgrader.
		/// The createdOn and modifiedOn attributes and every stepIndex must be present and
		/// parseable. GetAttribute returns an empty string for a missing attribute, and
		/// DateTime.Parse and int.Parse throw on that.
		/// </summary>
		public static RecipeDatasetData ReadDatasetFile(
		    [NotNull] string filePath,
		    [NotNull] IRecipeDatasetUpgrader upgrader)
		{
		    if (upgrader == null)
		    {
		        throw new ArgumentNullException(nameof(upgrader));
		    }

		    // An empty path is rejected with the same exception type as null.
		    if (string.IsNullOrEmpty(filePath))
		    {
		        throw new ArgumentNullException(nameof(filePath));
		    }

		    var document = new XmlDocument();
		    // With no resolver set, external resources referenced by the document are not fetched
		    // during Load.
		    document.XmlResolver = null;
		    document.Load(filePath);

		    var data = new RecipeDatasetData();

		    var root = document.DocumentElement;
		    if (root != null)
		    {
		        data.RecipeType = root.GetAttribute(XmlConstants.RecipeType);
		        data.RecipeTypeVersion = root.GetAttribute(XmlConstants.RecipeTypeVersion);
		        data.Comment = root.GetAttribute(XmlConstants.Comment);
		        data.Description = root.GetAttribute(XmlConstants.Description);
		        // The stored text is read as local time and converted to UTC by GetDateTimeUtc.
		        data.CreatedOnUtc = GetDateTimeUtc(root.GetAttribute(XmlConstants.CreatedOn));
		        data.CreatedBy = root.GetAttribute(XmlConstants.CreatedBy);
		        data.ModifiedOnUtc = GetDateTimeUtc(root.GetAttribute(XmlConstants.ModifiedOn));
		        data.ModifiedBy = root.GetAttribute(XmlConstants.ModifiedBy);

		        // SelectSingleNode and SelectNodes treat these names as relative XPath, so only
		        // direct children with exactly that name match. The same holds for Steps, Step,
		        // Parameters and Parameter below.
		        var groups = root.SelectSingleNode(XmlConstants.Groups);
		        // If the Groups element is absent, data.Parameters keeps whatever the new
		        // RecipeDatasetData set it to.
		        if (groups != null)
		        {
		            var datasetGroups = new List<RecipeDatasetGroupData>();
		            foreach (XmlElement groupElement in groups.SelectNodes(XmlConstants.Group))
		            {
		                var datasetGroup = new RecipeDatasetGroupData
		                {
		                    GroupName = groupElement.GetAttribute(XmlConstants.Name)
		                };

		                var steps = groupElement.SelectSingleNode(XmlConstants.Steps);
		                // A group without a Steps element keeps its Steps property unassigned,
		                // while an empty Steps element yields an empty array.
		                if (steps != null)
		                {
		                    var datasetSteps = new List<RecipeDatasetStepData>();
		                    foreach (XmlElement stepElement in steps.SelectNodes(XmlConstants.Step))
		                    {
		                        // StepIndex is parsed with the invariant culture, matching how
		                        // AddStepElement writes it.
		                        var datasetStep = new RecipeDatasetStepData
		                        {
		                            StepIndex = int.Parse(
		                                stepElement.GetAttribute(XmlConstants.StepIndex),
		                                CultureInfo.InvariantCulture)
		                        };

		                        var parameters = stepElement.SelectSingleNode(XmlConstants.Parameters);
		                        if (parameters != null)
		                        {
		                            var datasetParameters = new List<RecipeDatasetParameterData>();
		                            foreach (XmlElement parameterElement in parameters.SelectNodes(XmlConstants.Parameter))
		                            {
		                                var datasetParameter = new RecipeDatasetParameterData
		                                {
		                                    Name = parameterElement.GetAttribute(XmlConstants.Name),
		                                    Value = parameterElement.GetAttribute(XmlConstants.Value)
		                                };

		                                // A missing attribute gives an empty string, which
		                                // TryParse rejects, so IsAdjustable, minimum and maximum
		                                // keep their defaults. They are set only when isAdjustable
		                                // holds "True" or "False" in any letter case. The writer
		                                // emits it only when it is true.
		                                if (bool.TryParse(parameterElement.GetAttribute(XmlConstants.IsAdjustable), out bool isAdjustable))
		                                {
		                                    datasetParameter.IsAdjustable = isAdjustable;
		                                    datasetParameter.AdjustmentMinimum = parameterElement.GetAttribute(XmlConstants.Minimum);
		                                    datasetParameter.AdjustmentMaximum = parameterElement.GetAttribute(XmlConstants.Maximum);
		                                }

		                                // Same pattern: adjustedValue is read only when
		                                // hasAdjustedValue parses as a boolean.
		                                if (bool.TryParse(parameterElement.GetAttribute(XmlConstants.HasAdjustedValue), out bool hasAdjustedValue))
		                                {
		                                    datasetParameter.HasAdjustedValue = hasAdjustedValue;
		                                    datasetParameter.AdjustedValue = parameterElement.GetAttribute(XmlConstants.AdjustedValue);
		                                }

		                                datasetParameters.Add(datasetParameter);
		                            }

		                            datasetStep.Parameters = datasetParameters.ToArray();
		                        }

		                        datasetSteps.Add(datasetStep);
		                    }
		                    datasetGroup.Steps = datasetSteps.ToArray();
		                }
		                datasetGroups.Add(datasetGroup);
		            }

		            data.Parameters = new RecipeDatasetParametersData
		            {
		                ParameterGroups = datasetGroups.ToArray()
		            };
		        }
		    }

		    // Runs on every read, even when no Groups element was found; the upgrader receives
		    // whatever data.Parameters holds at this point.
		    upgrader.Upgrade(data.Parameters);

		    return data;
		}

        /// <summary>
        /// Builds a new document from the dataset and writes it to the path. The path is checked
        /// for null but not for being empty.
        /// </summary>
        public static void SaveDatasetFile(
		    [NotNull] string filePath,
		    [NotNull] RecipeDatasetData data)
	    {
		    if (filePath == null)
		    {
			    throw new ArgumentNullException(nameof(filePath));
		    }

		    if (data == null)
		    {
			    throw new ArgumentNullException(nameof(data));
		    }

		    var document = new XmlDocument();
            // ReadRecipeDatasetFileInfo looks for this exact element name, while ReadDatasetFile
            // accepts any root element.
            var root = document.CreateElement(XmlConstants.Recipe);
            document.AppendChild(root);

            root.SetAttribute(XmlConstants.RecipeType, data.RecipeType);
            root.SetAttribute(XmlConstants.RecipeTypeVersion, data.RecipeTypeVersion);
            root.SetAttribute(XmlConstants.Comment, data.Comment);
            root.SetAttribute(XmlConstants.Description, data.Description);
            // ToString with the invariant culture uses the general pattern "MM/dd/yyyy HH:mm:ss",
            // so sub-second parts are dropped. For example, 10:00:00.500 UTC in a UTC+1 zone is
            // written as 11:00:00 and read back as 10:00:00 UTC.
            root.SetAttribute(XmlConstants.CreatedOn, data.CreatedOnUtc.ToLocalTime().ToString(CultureInfo.InvariantCulture));
            root.SetAttribute(XmlConstants.CreatedBy, data.CreatedBy);
            root.SetAttribute(XmlConstants.ModifiedOn, data.ModifiedOnUtc.ToLocalTime().ToString(CultureInfo.InvariantCulture));
            root.SetAttribute(XmlConstants.ModifiedBy, data.ModifiedBy);

            // The Groups element is always written, even with no parameters, so reading such a
            // file yields an empty group array rather than skipping the Parameters assignment.
            var groups = XmlUtilities.CreateChildElement(root, XmlConstants.Groups);

            if (data.Parameters != null)
            {
                foreach (var group in data.Parameters.ParameterGroups)
                {
                    AddGroupElement(groups, group);
                }
            }

		    SharedUtilities.EnsureDirectoryOfFileCreated(filePath);
            // Nothing is written until the whole document has been built, so an exception in the
            // helpers above leaves the file untouched by this call.
            XmlUtilities.SaveSafely(document, filePath);
	    }

        /// <summary>
        /// Reads only the root attributes with a forward-only reader, so the file is not loaded
        /// whole. Name and version come from the file name, not from the content. Attributes
        /// missing from the file leave null strings and default(DateTime) values.
        /// </summary>
        public static RecipeDatasetFileInfo ReadRecipeDatasetFileInfo(string filePath, bool isVersioned)
        {
            string recipeType = null;
            string recipeTypeVersion = null;
            string description = null;
            string comment = null;
            DateTime createdOnUtc = default(DateTime);
            string createdBy = null;
            DateTime modifiedOnUtc = default(DateTime);
            string modifiedBy = null;

            // The scan stops after 20 nodes. The XML declaration, whitespace and comments all
            // count, so a Recipe element that appears later leaves every header field at its
            // default without an error.
            const int maxOperations = 20;
            var xmlReaderSettings = new XmlReaderSettings();
            xmlReaderSettings.Async = false;
            using (var reader = XmlReader.Create(filePath, xmlReaderSettings))
            {
                int operations = 0;
                // Read runs before the limit check, so one further node is read but never
                // examined.
                while (reader.Read() && operations < maxOperations)
                {
                    if (reader.NodeType == XmlNodeType.Element)
                    {
                        // Name is the qualified name, so a prefixed Recipe element does not match.
                        // A differently named element does not stop the loop, which goes on into
                        // its children.
                        if (reader.Name == XmlConstants.Recipe)
                        {
                            // MoveToNextAttribute walks the element's attributes in order, and the
                            // switch ignores names it does not know.
                            while (reader.MoveToNextAttribute())
                            {
                                switch (reader.Name)
                                {
                                    case XmlConstants.RecipeType:
                                        recipeType = reader.Value;
                                        break;
                                    case XmlConstants.RecipeTypeVersion:
                                        recipeTypeVersion = reader.Value;
                                        break;
                                    case XmlConstants.Comment:
                                        comment = reader.Value;
                                        break;
                                    case XmlConstants.Description:
                                        description = reader.Value;
                                        break;
                                    case XmlConstants.CreatedOn:
                                        // Same conversion as GetDateTimeUtc: the text is taken as
                                        // local time, then converted to UTC. Text that cannot be
                                        // parsed throws here.
                                        createdOnUtc = DateTime.SpecifyKind(
                                            DateTime.Parse(
                                                reader.Value,
                                                CultureInfo.InvariantCulture),
                                            DateTimeKind.Local).ToUniversalTime();
                                        break;
                                    case XmlConstants.CreatedBy:
                                        createdBy = reader.Value;
                                        break;
                                    case XmlConstants.ModifiedOn:
                                        modifiedOnUtc = DateTime.SpecifyKind(
                                            DateTime.Parse(
                                                reader.Value,
                                                CultureInfo.InvariantCulture),
                                            DateTimeKind.Local).ToUniversalTime();
                                        break;
                                    case XmlConstants.ModifiedBy:
                                        modifiedBy = reader.Value;
                                        break;
                                }
                            }

                            // Leaves the loop after the first Recipe element, so no further nodes
                            // are read.
                            break;
                        }
                    }

                    operations++;
                }
            }

            var info = new RecipeDatasetFileInfo
            {
                RecipeType = recipeType,
                RecipeTypeVersion = recipeTypeVersion,
                Comment = comment,
                Description = description,
                CreatedOnUtc = createdOnUtc,
                CreatedBy = createdBy,
                ModifiedOnUtc = modifiedOnUtc,
                ModifiedBy = modifiedBy
            };

            string fileName = Path.GetFileNameWithoutExtension(filePath);
            string name;
            int? version;
            // A versioned file must have a version in its name that ParseVersionedRecipeName can
            // split off. Otherwise the call fails with NotSupportedException, even though the
            // header has already been read.
            if (isVersioned)
            {
                if (!RecipeFilePathUtilities.ParseVersionedRecipeName(fileName, out name, out int parsedVersion))
                {
                    throw new NotSupportedException($"File name {filePath} without version part");
                }
                version = parsedVersion;
            }
            else
            {
                version = null;
                // Without versioning, the whole file name without its extension is the dataset
                // name and Version stays null.
                name = fileName;
            }

            info.Version = version;
            info.Name = name;
            
            return info;
        }

        /// <summary>
        /// Writes a Group with its name and a Steps child that is present even for zero steps.
        /// group.Steps is enumerated directly, so it must be an array.
        /// </summary>
        private static void AddGroupElement(XmlElement parentElement, RecipeDatasetGroupData group)
        {
            XmlElement groupElement = XmlUtilities.CreateChildElement(parentElement, XmlConstants.Group);
            groupElement.SetAttribute(XmlConstants.Name, group.GroupName);

            XmlElement stepsElement = XmlUtilities.CreateChildElement(groupElement, XmlConstants.Steps);
            foreach (var step in group.Steps)
            {
                AddStepElement(stepsElement, step);
            }
        }

        /// <summary>
        /// StepIndex is written with the invariant culture so that int.Parse in ReadDatasetFile
        /// reads it back in any locale. step.Parameters is enumerated directly and must be an
        /// array.
        /// </summary>
        private static void AddStepElement(XmlElement parentElement, RecipeDatasetStepData step)
        {
            XmlElement stepElement = XmlUtilities.CreateChildElement(parentElement, XmlConstants.Step);

            stepElement.SetAttribute(XmlConstants.StepIndex, step.StepIndex.ToString(CultureInfo.InvariantCulture));

            XmlElement parametersElement = XmlUtilities.CreateChildElement(stepElement, XmlConstants.Parameters);
            foreach (var parameter in step.Parameters)
            {
                AddParameterElement(parametersElement, parameter);
            }
        }

        /// <summary>
        /// Optional attributes are written only when their flag is true. bool.ToString yields
        /// "True", which bool.TryParse accepts on read. A false flag therefore comes back as an
        /// absent attribute, which the reader treats as the default.
        /// </summary>
        private static void AddParameterElement(
            XmlElement parentElement,
            RecipeDatasetParameterData parameter)
        {
            XmlElement element = XmlUtilities.CreateChildElement(parentElement, XmlConstants.Parameter);
            element.SetAttribute(XmlConstants.Name, parameter.Name);
            element.SetAttribute(XmlConstants.Value, parameter.Value);
            if (parameter.IsAdjustable)
            {
                element.SetAttribute(XmlConstants.IsAdjustable, parameter.IsAdjustable.ToString(CultureInfo.InvariantCulture));
                element.SetAttribute(XmlConstants.Minimum, parameter.AdjustmentMinimum);
                element.SetAttribute(XmlConstants.Maximum, parameter.AdjustmentMaximum);
            }
            if (parameter.HasAdjustedValue)
            {
                element.SetAttribute(XmlConstants.HasAdjustedValue, parameter.HasAdjustedValue.ToString(CultureInfo.InvariantCulture));
                element.SetAttribute(XmlConstants.AdjustedValue, parameter.AdjustedValue);
            }
        }

        /// <summary>
        /// SpecifyKind marks the parsed text as Local without shifting it, and ToUniversalTime then
        /// applies the current zone offset. For example, 11:00 read in a UTC+1 zone becomes 10:00
        /// UTC.
        /// </summary>
        private static DateTime GetDateTimeUtc(string invariantDateTimeAsLocal)
        {
            return DateTime.SpecifyKind(
                DateTime.Parse(
                    invariantDateTimeAsLocal,
                    CultureInfo.InvariantCulture),
                DateTimeKind.Local).ToUniversalTime();
        }
    }
}
