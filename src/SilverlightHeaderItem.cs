/*
 * Models a grid header cell. The archetype marks it as a column header ("GridHeaderItem") or a row
 * header ("GridLeftHeaderItem"), and the Index setter writes the index under "Column Index" or
 * "Row Index" to match. Setting IsColumnHeader rewrites Subtype and re-applies the stored index,
 * so the index properties follow the new orientation.
 */
using Capture.DNET2;
using System.Windows.Automation;

namespace Capture.Silverlight
{
    /// <summary>
    /// Represents a Silverlight control for header items on all edges of a grid
    /// </summary>
    internal class SilverlightHeaderItem : SilverlightElement, IRequestableGridItem
    {
        private int index = -1;
        
        public SilverlightHeaderItem(SilverlightElementInfo elementInfo)
            : base(elementInfo, "GridHeaderItem")
        {
        }

        public bool IsColumnHeader
        {
            get
            {
                return GetArchetype() == "GridHeaderItem";
            }
            set
            {
                if (value)
                {
                    this.archetype = "GridHeaderItem";
                }
                else
                {
                    this.archetype = "GridLeftHeaderItem";
                }

                RemoveProperty("Subtype");
                AddProperty("Subtype", false, GetSubType());

                // Re-applying the stored index drops whichever Column Index or Row Index property
                // was present and writes the one that matches the new orientation.
                Index = index;
            }
        }

        public int Index
        {
            set
            {
                index = value;

                RemoveProperty("Index");
                RemoveProperty("Column Index");
                RemoveProperty("Row Index");

                AddProperty("Index", false, index);
                if (IsColumnHeader)
                {
                    AddProperty("Column Index", false, index);
                }
                else
                {
                    AddProperty("Row Index", false, index);
                }
            }
        }

        public override int CollectInformation(nint captureConfigHandle)
        {
            int ret = base.CollectInformation(captureConfigHandle);

            if (ret == 0)
            {
                string text = this.UIAName;
                // Starts at -1; the setter also adds the Index property and the Column Index
                // property, since the archetype is still "GridHeaderItem" at this point.
                Index = -1;
                
                AddProperty("Text", false, text);
            }

            return ret;
        }

        protected override int DoPostCollectFiltering(nint captureConfigHandle)
        {
            int ret = base.DoPostCollectFiltering(captureConfigHandle);

            if (ret == 0)
            {
                // Children with the "Label" archetype are handed to
                // AdoptGrandChildrenOfAllChildrenByArchetype after base filtering succeeds.
                AdoptGrandChildrenOfAllChildrenByArchetype(new string[] { "Label" });
            }

            return ret;
        }
    }
}
