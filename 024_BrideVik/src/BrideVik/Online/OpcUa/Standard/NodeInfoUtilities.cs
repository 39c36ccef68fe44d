/*
 * Helpers for naming OPC UA nodes: the combined object, variable and view categories, a
 * "namespace:value" id text, splitting a slash path into parts, and choosing a node's display or
 * browse name.
 */
using Opc.UaFx;
using Opc.UaFx.Client;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;

namespace BrideVik.Online.OpcUa.Standard
{
    public static class NodeInfoUtilities
    {
        public enum OpcUaNodeNameType
        {
            DisplayName = 0,
            BrowseName
        }

        #region Const Settings
        public const char PathSeparatorChar = '/';
        #endregion Const Settings

        public static OpcNodeCategory GetRequiredNodeCategories()
        {
            return
                OpcNodeCategory.Objects |
                OpcNodeCategory.Variables |
                OpcNodeCategory.Views;
        }

        /// <summary>
        /// Both overloads return null for a missing node or id, and trace any exception and return
        /// null, so callers get null rather than an error.
        /// </summary>
        internal static string GetFullyQualifiedNodeId(OpcNodeInfo nodeInfo)
        {
            if (nodeInfo == null)
            {
                return null;
            }

            try
            {
                OpcNodeId opcNodeId = nodeInfo.NodeId;
                if (opcNodeId == (OpcNodeId)null)
                {
                    return null;
                }

                return GetFullyQualifiedNodeId(opcNodeId);
            }
            catch (Exception x)
            {
                Trace.WriteLine(x);
            }

            return null;
        }

        internal static string GetFullyQualifiedNodeId(OpcNodeId nodeId)
        {
            if (nodeId == (OpcNodeId)null)
            {
                return null;
            }

            try
            {
                int namespaceIndex = nodeId.NamespaceIndex;
                // Namespace 2 with value "Tank.Level" gives "2:Tank.Level", the same prefix form
                // that GetRelativeName in NodeInfoProvider splits apart.
                return namespaceIndex.ToString(CultureInfo.InvariantCulture) + ":" + Convert.ToString(nodeId.Value, CultureInfo.InvariantCulture);
            }
            catch (Exception x)
            {
                Trace.WriteLine(x);
            }

            return null;
        }

        /// <summary>
        /// Lowercases with invariant culture by default and drops empty parts, so "/Plant//Tank/"
        /// gives "plant" and "tank". A null name throws.
        /// </summary>
        internal static List<string> GetDataPointAddressParts(string fullName, char pathSeparatorChar, bool makeLowercase = true)
        {
            if (makeLowercase)
            {
                fullName = fullName.ToLowerInvariant();
            }

            return new List<string>(fullName.Split(new char[] { pathSeparatorChar }, StringSplitOptions.RemoveEmptyEntries));
        }

        public static string GetNodeName(OpcNodeInfo opcNodeInfo, OpcUaNodeNameType nodeNametype)
        {
            if (opcNodeInfo == null)
            {
                throw new ArgumentNullException(nameof(opcNodeInfo));
            }

            if (nodeNametype == OpcUaNodeNameType.BrowseName)
            {
                return GetBrowseName(opcNodeInfo);
            }
            else
            {
                return (string)opcNodeInfo.DisplayName;
            }
        }

        /// <summary>
        /// An OpcName value yields its Value text; any other value falls back to its ToString.
        /// </summary>
        private static string GetBrowseName(OpcNodeInfo opcNodeInfo)
        {
            object nodeValue = opcNodeInfo.Attribute(OpcAttribute.BrowseName).Value.Value;
            if (nodeValue is OpcName opcName)
            {
                return opcName.Value;
            }
            else
            {
                return nodeValue.ToString();
            }
        }
    }
}
