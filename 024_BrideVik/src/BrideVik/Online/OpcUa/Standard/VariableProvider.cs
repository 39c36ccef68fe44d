/*
 * Resolves slash-separated variable paths to OPC UA node infos by browsing the server's address
 * space one folder level at a time and caching each folder's child list. GetVariableInfos first
 * walks all requested paths level by level. It loads each uncached folder by finding it among its
 * parent's cached children and browsing its children, then looks each variable up by name in its
 * parent folder's list. The root entry holds the children of the server's Objects folder and is
 * added at construction and after Clear, but only when addressing is not NodeId. NodePath supplies
 * the path keys and level prefixes, and the nested helper blocks on tasks with the synchronization
 * context removed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Opc.Ua;
using Opc.UaFx;
using Opc.UaFx.Client;

namespace BrideVik.Online.OpcUa.Standard
{
    internal sealed class VariableProvider
    {
        /// <summary>
        /// Maps a folder path Id to its cached child infos; a folder whose lookup or browse failed
        /// is stored with an empty list, so it is not browsed again until Clear.
        /// </summary>
        private readonly Dictionary<string, IEnumerable<ChildOpcNodeInfo>> m_FoldersCache;
        private readonly OpcClient m_OpcClient;
        private readonly NodeAddressingMode m_NodeAddressingMode;

        public VariableProvider(OpcClient opcClient, NodeAddressingMode addressingMode)
        {
            m_NodeAddressingMode = addressingMode;
            m_OpcClient = opcClient ?? throw new ArgumentNullException(nameof(opcClient));
            m_FoldersCache = new Dictionary<string, IEnumerable<ChildOpcNodeInfo>>();

            AddObjectsNodeToCache();
        }

        /// <summary>
        /// Drops every cached folder and rebrowses the Objects folder, so the next request reloads
        /// folders from the server.
        /// </summary>
        public void Clear()
        {
            lock (this)
            {
                m_FoldersCache.Clear();
                AddObjectsNodeToCache();
            }
        }

        /// <summary>
        /// Returns one entry per input path, in the same order; an entry is null when the
        /// variable's name is not among its parent folder's children, which includes the case where
        /// that folder could not be found or browsed.
        /// </summary>
        public IEnumerable<ChildOpcNodeInfo> GetVariableInfos(NodePath[] variablePathes)
        {
            lock (this)
            {
                EnsureFoldersCreated(variablePathes);

                return variablePathes.Select(a => GetChildOpcNodeInfo(a)).ToArray();
            }
        }

        /// <summary>
        /// Loads levels in ascending order because a folder at level n is located in the cached
        /// child list of its parent at level n - 1. Example: "a/b/c" yields folder "a" at level 0
        /// and "a/b" at level 1, and the variable "c" is then looked up in the "a/b" list.
        /// </summary>
        private void EnsureFoldersCreated(NodePath[] variableAddresses)
        {
            lock (this)
            {
                // An empty array gives -1, so the loop body never runs.
                int maxLevelIndex = variableAddresses.Length == 0 ? -1 : variableAddresses.Max(a => a.MaxFolderLevel);

                for (int levelIndex = 0; levelIndex <= maxLevelIndex; ++levelIndex)
                {
                    var folderPathes = variableAddresses
                        .Where(a => a.HasFolderOnLevel(levelIndex))
                        .Select(a => a.GetFolderPathAtLevel(levelIndex));
                    // Distinct uses NodePath equality by Id, so paths sharing a folder load it
                    // once; a second Add of the same key would throw.
                    folderPathes = folderPathes.Distinct().ToArray();

                    EnsureFoldersAtSameLevelCreated(folderPathes, levelIndex);
                }
            }
        }

        /// <summary>
        /// Skips folders already cached and loads the rest; LoadChildrenAsync does its work
        /// synchronously and returns a completed task, so the wait below ends at once.
        /// </summary>
        private void EnsureFoldersAtSameLevelCreated(IEnumerable<NodePath> folderPathes, int level)
        {
            if (!folderPathes.Any())
            {
                return;
            }

            int startTime = Environment.TickCount;

            List<NodePath> foldersThatHaveToBeLoaded = new List<NodePath>();

            foreach (NodePath folderPath in folderPathes)
            {
                lock (m_FoldersCache)
                {
                    if (!m_FoldersCache.ContainsKey(folderPath.Id))
                    {
                        foldersThatHaveToBeLoaded.Add(folderPath);
                    }
                }
            }

            // Clearing the synchronization context lets the blocking wait proceed without
            // continuations posting back to the blocked thread; Await swallows exceptions from the
            // tasks.
            using (var awaiter = new BrideVik.AwaitWithoutSynchronizationContextHelper())
            {
                List<Task> tasks = new List<Task>();

                foreach (NodePath folderToLoad in foldersThatHaveToBeLoaded)
                {
                    Task t = LoadChildrenAsync(folderToLoad);
                    tasks.Add(t);
                }

                awaiter.Await(Task.WhenAll(tasks));
            }

            int duration = Environment.TickCount;
        }

        /// <summary>
        /// Finds missingFolder's entry among the cached children of parent, which must already be
        /// cached or the indexer throws; returns null when no child name matches.
        /// </summary>
        private ChildOpcNodeInfo GetChild(NodePath parent, NodePath missingFolder)
        {
            lock (m_FoldersCache)
            {
                var childInfo = m_FoldersCache[parent.Id].FirstOrDefault(a => AreNodeNamesEqual(a, missingFolder.LastPartName));

                return childInfo;
            }
        }

        /// <summary>
        /// In BrowseName mode a name may carry a namespace prefix: "2:Motor" matches only a child
        /// named "Motor" (ignoring case) with namespace index 2, while "Motor" matches that name in
        /// any namespace. Other modes compare the full name ignoring case.
        /// </summary>
        private bool AreNodeNamesEqual(ChildOpcNodeInfo info, string name2)
        {
            if (m_NodeAddressingMode != NodeAddressingMode.BrowseName)
            {
                return String.Compare(info.Name, name2, StringComparison.CurrentCultureIgnoreCase) == 0;
            }

            GetRelativeName(name2, out var relativeName, out var namespaceIndex);

            if (namespaceIndex != null)
            {
                if (namespaceIndex != info.NamespaceIndex)
                {
                    return false;
                }
            }

            return String.Compare(relativeName, info.Name, StringComparison.CurrentCultureIgnoreCase) == 0;
        }

        /// <summary>
        /// Splits off a leading integer before the first colon as the namespace index; with no
        /// colon, a colon at position 0 or a non-numeric prefix, the whole name is kept and the
        /// index stays null.
        /// </summary>
        private static void GetRelativeName(string name, out string relativeName, out int? namespaceIndex)
        {
            relativeName = name;
            namespaceIndex = null;

            if (String.IsNullOrEmpty(name))
            {
                return;
            }

            int index = name.IndexOf(':');

            if (index > 0 && Int32.TryParse(name.Substring(0, index), System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out var namspace))
            {
                namespaceIndex = namspace;
                relativeName = name.Substring(index + 1);
            }
        }

        private Task LoadChildrenAsync(NodePath folderToLoad)
        {
            ChildOpcNodeInfo parent = GetChild(folderToLoad.GetParent(), folderToLoad);

            // A folder absent from its parent gets an empty list, so every variable below it
            // resolves to null.
            if (parent == null)
            {
                IEnumerable<ChildOpcNodeInfo> children = new List<ChildOpcNodeInfo>();

                lock (m_FoldersCache)
                {
                    m_FoldersCache.Add(folderToLoad.Id, children);
                }

            }
            else
            {
                IEnumerable<ChildOpcNodeInfo> children;

                try
                {
                    // A browse error caches an empty list as well.
                    children = CreateChildren((OpcNodeInfo)parent?.OpcNodeInfo, folderToLoad.Id).ToArray();
                }
                catch (System.Exception ex)
                {
                    children = new List<ChildOpcNodeInfo>();
                }


                lock (m_FoldersCache)
                {
                    m_FoldersCache.Add(folderToLoad.Id, children);
                }
            }
            

            return Task.FromResult(true);
        }

        /// <summary>
        /// Browses folderNode's children of the required categories and wraps each in a
        /// ChildOpcNodeInfo for the current addressing mode. If browsing throws while the client is
        /// disconnected, it reconnects and retries once; a failure while connected, or a failed
        /// retry, yields an empty result.
        /// </summary>
        private IEnumerable<ChildOpcNodeInfo> CreateChildren(OpcNodeInfo folderNode, string folderId)
        {
            int perfStart = Environment.TickCount;

            IEnumerable<OpcNodeInfo> children = null;

            try
            {
                children = folderNode.Children(NodeInfoUtilities.GetRequiredNodeCategories()).ToArray();
            }
            catch (System.Exception ex)
            {
                try
                {
                    if (m_OpcClient.State != OpcClientState.Connected)
                    {
                        m_OpcClient.Connect();
                        children = folderNode.Children(NodeInfoUtilities.GetRequiredNodeCategories()).ToArray();
                    }
                }
                catch (System.Exception ex2)
                {

                    children = null;
                }
            }

            
            if(children == null)
            {
                children = new List<OpcNodeInfo>();
            }

            int duration = Environment.TickCount;


            var resultInfos = children.Select(a => new ChildOpcNodeInfo(a, m_NodeAddressingMode)).ToArray();
            int afterFilterDuration = Environment.TickCount;
            return resultInfos;
        }

        /// <summary>
        /// Copies the parent folder's list under the lock so the name matching runs without holding
        /// it; a one-part path uses the Root entry.
        /// </summary>
        private ChildOpcNodeInfo GetChildOpcNodeInfo(NodePath variable)
        {
            IEnumerable<ChildOpcNodeInfo> folderCacheValue;

            lock (m_FoldersCache)
            {
                folderCacheValue = m_FoldersCache[variable.GetParent().Id].ToArray();
            }

            var opinfo = folderCacheValue.FirstOrDefault(a => AreNodeNamesEqual(a, variable.LastPartName));
            return opinfo;
        }

        /// <summary>
        /// Caches the children of the standard Objects folder under Root's Id, the parent looked up
        /// for first-level folders and one-part variables.
        /// </summary>
        private void AddObjectsNodeToCache()
        {
            if (m_NodeAddressingMode != NodeAddressingMode.NodeId)
            {
                var baseNode = m_OpcClient.BrowseNode(Opc.Ua.ObjectIds.ObjectsFolder);

                m_FoldersCache.Add(NodePath.Root.Id, CreateChildren(baseNode, String.Empty));
            }
        }

        /// <summary>
        /// Removes the current synchronization context for the lifetime of the instance and
        /// restores the captured one on Dispose, so it should be created and disposed on the same
        /// thread, as in a using block.
        /// </summary>
        public sealed class AwaitWithoutSynchronizationContextHelper : IDisposable
        {
            private readonly SynchronizationContext m_PreviouSynchronizationContext;

            public AwaitWithoutSynchronizationContextHelper()
            {
                m_PreviouSynchronizationContext = SynchronizationContext.Current;
                SynchronizationContext.SetSynchronizationContext(null);
            }

            public void Dispose()
            {
                SynchronizationContext.SetSynchronizationContext(m_PreviouSynchronizationContext);
            }

            /// <summary>
            /// Swallows only TaskCanceledException; other exceptions from the wait reach the
            /// caller.
            /// </summary>
            public void Await(Task t, CancellationToken cancellationToken)
            {
                try
                {
                    t.Wait(cancellationToken);
                }
                catch (TaskCanceledException)
                {
                }
            }

            /// <summary>
            /// Returns without notice on timeout, since the result of Wait is ignored, and swallows
            /// every exception.
            /// </summary>
            public void Await(Task t, int timeoutInMilliseconds)
            {
                try
                {
                    t.Wait(timeoutInMilliseconds);
                }
                catch (Exception)
                {
                }
            }

            /// <summary>
            /// Blocks until the task ends and swallows every exception, so a faulted task is silent
            /// to the caller.
            /// </summary>
            public void Await(Task t)
            {
                try
                {
                    t.Wait();
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Identifies a node by its parts joined with '/'; Equals and GetHashCode use only that Id,
        /// so it serves as a dictionary and Distinct key.
        /// </summary>
        [System.Diagnostics.DebuggerDisplay("{ToString()}")]
        public sealed class NodePath
        {
            /// <summary>
            /// A single empty part; GetParent returns Root for any one-part path, including Root
            /// itself.
            /// </summary>
            public static readonly NodePath Root = new NodePath(new[] { string.Empty });
            private readonly List<string> m_Parts;

            public string OriginalPath { get; }

            public NodePath(IEnumerable<string> parts)
            {
                if (parts == null)
                {
                    throw new ArgumentNullException(nameof(parts));
                }

                m_Parts = parts.ToList<string>();
                Id = String.Join(('/').ToString(), m_Parts);
                OriginalPath = Id;
            }

            /// <summary>
            /// Lowercases the address before splitting, so Id and part names are lowercase while
            /// OriginalPath keeps the input casing; paths built from parts are not lowercased.
            /// </summary>
            public NodePath(string fullAddress)
            {
                OriginalPath = fullAddress;

                var lowerPath = fullAddress.ToLowerInvariant();

                m_Parts = NodeInfoUtilities.GetDataPointAddressParts(lowerPath, '/', true);

                Id = String.Join('/'.ToString(), m_Parts);
            }

            public string Id { get; }

            public override bool Equals(object obj)
            {
                NodePath path = obj as NodePath;

                if (path == null)
                {
                    return false;
                }

                return this.Id == path.Id;
            }

            public override int GetHashCode()
            {
                return Id.GetHashCode();
            }

            /// <summary>
            /// Index of the deepest folder level, the parts count minus two: "a/b/c" gives 1, and a
            /// one-part path gives -1.
            /// </summary>
            public int MaxFolderLevel => m_Parts.Count - 2;

            /// <summary>
            /// Folder levels run from 0 to the parts count minus two, since the last part is the
            /// variable itself.
            /// </summary>
            public bool HasFolderOnLevel(int levelIndex)
            {
                int folderCount = m_Parts.Count - 1;

                return levelIndex <= (folderCount - 1);
            }

            /// <summary>
            /// Prefix of the first levelIndex + 1 parts: level 0 of "a/b/c" is "a".
            /// </summary>
            public NodePath GetFolderPathAtLevel(int levelIndex)
            {
                return new NodePath(m_Parts.Take(levelIndex + 1));
            }

            public string FirstPartName => m_Parts.Count > 0 ? m_Parts[0] : null;

            public string LastPartName => m_Parts.Count > 0 ? m_Parts[m_Parts.Count - 1] : null;

            public NodePath GetParent()
            {
                if (m_Parts.Count == 1)
                {
                    return Root;
                }

                return new NodePath(m_Parts.Take(m_Parts.Count - 1));
            }

            public override string ToString()
            {
                string result = $"NodePath: {Id}";

                return result;
            }
        }
    }
}
