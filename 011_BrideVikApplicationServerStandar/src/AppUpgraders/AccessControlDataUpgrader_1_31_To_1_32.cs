/*
 * Rewrites access-control entries for protected views so that protection follows each place a view
 * is shown. Every HmiView entry whose id names a view in the presentation data is switched to
 * HmiViewContainer scope. For each view reference that points at that view, a new HmiView entry is
 * appended, keyed by the reference's own id and carrying a copy of the granted roles.
 * FindAllElements gathers all view references once by walking views and view frames through the
 * recursive CollectElements, and AddArrayElement grows the entry array one element at a time.
 */
namespace BrideVik.ApplicationServer.Standard.AppUpgraders
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using BrideVik.ApplicationServer.Interfaces;

    public class AccessControlDataUpgrader_1_31_To_1_32 : AccessControlDataUpgraderStep
    {
        public AccessControlDataUpgrader_1_31_To_1_32()
            : base(new Version(1, 32, 0, 0))
        {
        }

        public override void Execute(AccessControlData data, PresentationData helperPresentationData)
        {
            // Protected views are changed to the view container scope. Every view reference to such a view
            // gets an additional entry with the view scope and the id of that reference.
            string[] viewIds = helperPresentationData.Views?.Select(a => a.ViewId).ToArray() ?? new string[0];
            HashSet<string> containerViewIds = new HashSet<string>(viewIds);
            if (data?.AccessProtectedObjects != null)
            {
                // Collected once, before any entry is modified, because the references depend only
                // on the presentation data.
                var allViewReferences = this.FindAllElements<ViewReferenceDescription>(helperPresentationData).ToList();
                foreach (var accessProtectedObject in data.AccessProtectedObjects.ToArray())
                {
                    // we need to clone the array because we want to enumerate the original content and change only the copy in the loop
                    if (accessProtectedObject.ObjectScope == AccessProtectedObjectScope.HmiView && containerViewIds.Contains(accessProtectedObject.ObjectId))
                    {
                        // change original to container object scope
                        accessProtectedObject.ObjectScope = AccessProtectedObjectScope.HmiViewContainer;

                        // create a new entry for each reference
                        foreach (var viewReferenceDescription in allViewReferences.Where(a => a.ViewId == accessProtectedObject.ObjectId))
                        {
                            // Example: view "V1" protected for roles [A] and shown by references
                            // R1 and R2 leaves the V1 entry with container scope and appends two
                            // HmiView entries, R1 and R2, each with its own copy of [A]. Appended
                            // entries lie outside the snapshot being iterated, so they are never
                            // revisited, even if a reference id equals a view id.
                            var newProtectedObjectData = new AccessProtectedObjectData()
                            {
                                GrantedRoles = accessProtectedObject.GrantedRoles?.ToArray(),  // clone array
                                ObjectId = ((IObjectIdSupport) viewReferenceDescription).Id,
                                ObjectScope = AccessProtectedObjectScope.HmiView
                            };
                            // Each append allocates a new array and reassigns the property.
                            data.AccessProtectedObjects = AddArrayElement(data.AccessProtectedObjects, newProtectedObjectData);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Views are searched before view frames, so results list view elements first; a missing
        /// array counts as empty.
        /// </summary>
        private IEnumerable<T> FindAllElements<T>(PresentationData helperPresentationData)
        {
            List<T> foundElements = new List<T>();

            foreach (var view in helperPresentationData.Views ?? new ViewDescription[0])
            {
                this.CollectElements(view.ViewElements, foundElements);
            }

            foreach (var viewFrame in helperPresentationData.ViewFrames ?? new ViewFrameDescription[0])
            {
                this.CollectElements(viewFrame.ViewFrameElements, foundElements);
            }

            return foundElements;
        }

        /// <summary>
        /// Depth-first: an element is matched against T and then searched for children, so a
        /// matching element that is also a container contributes itself and its nested matches.
        /// </summary>
        private void CollectElements<T>(IEnumerable<ILayoutPanelElementDescription> elements, List<T> foundElements)
        {
            if (elements == null)
            {
                return;
            }

            foreach (var layoutElement in elements)
            {
                if (layoutElement is T element)
                {
                    foundElements.Add(element);
                }

                // some other elements can contain child elements: StatusTemplate and LayoutElementsContainer
                if (layoutElement is StatusTemplateElementDescription statusTemplate)
                {
                    this.CollectElements(statusTemplate.ControlPanelDescription.LayoutElements, foundElements);
                }
                else if (layoutElement is ILayoutElementsContainerDescription container)
                {
                    this.CollectElements(container.LayoutElements, foundElements);
                }
            }
        }

        /// <summary>
        /// A null array is treated as empty, so the result always has one more element than the
        /// input, with the new element last.
        /// </summary>
        private static T[] AddArrayElement<T>(T[] elements, T newElement)
        {
            List<T> elementList = new List<T>();
            if (elements != null)
            {
                elementList.AddRange(elements);
            }

            elementList.Add(newElement);
            return elementList.ToArray();
        }
    }
}
