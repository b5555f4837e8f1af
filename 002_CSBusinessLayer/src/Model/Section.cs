/*
 * Section is a rectangular design area whose AngularPosition holds CornersFlag bits for its
 * angular corners. From those bits it derives corner radii, corner module positions and the
 * definition position for a block template, and it converts positions between absolute coordinates
 * and coordinates relative to its left-bottom corner. SortSectionComparer orders SectionKey values
 * by comparing their hash codes.
 */
using System.Runtime.Serialization;
using System.Windows;
using System.Xml.Serialization;
using CS.BusinessLayer.ParamTables;
using CS.Engine.Geometry;
using CS.BusinessLayer.Localization;
using System.Collections.Generic;
using CS.Engine;

namespace CS.BusinessLayer.Model
{
    [DataContract]
    public class Section : DesignEntity
    {
        public Section()
        { }

        public Section(Position posLeftBottom, decimal sizeX, decimal sizeY)
            : base(posLeftBottom, sizeX, sizeY)
        {
        }

        /// <summary>
        /// Bitmask of CornersFlag values; 0 means no angular corners.
        /// </summary>
        public int AngularPosition
        {
            get;
            set;
        }

        [XmlIgnore]
        public bool IsAngularLB
        {
            get { return (this.AngularPosition & (int)CornersFlag.LeftBottom) != 0; }
        }

        [XmlIgnore]
        public bool IsAngularRB
        {
            get { return (this.AngularPosition & (int)CornersFlag.RightBottom) != 0; }
        }

        [XmlIgnore]
        public bool IsAngularLT
        {
            get { return (this.AngularPosition & (int)CornersFlag.LeftTop) != 0; }
        }

        [XmlIgnore]
        public bool IsAngularRT
        {
            get { return (this.AngularPosition & (int)CornersFlag.RightTop) != 0; }
        }

        [XmlIgnore]
        public bool IsAngularT
        {
            get { return this.IsAngularLT || this.IsAngularRT; }
        }

        [XmlIgnore]
        public bool IsAngularB
        {
            get { return this.IsAngularRB || this.IsAngularLB; }
        }
        /// <summary>
        /// Flagged corners get the inner radius, the others 0.
        /// </summary>
        public CornerRadius GetCornersRadiuses(double innerRadius)
        {
            return new CornerRadius()
            {
                TopLeft = (this.AngularPosition & (int)CornersFlag.LeftTop) != 0 ? innerRadius : 0,
                BottomLeft = (this.AngularPosition & (int)CornersFlag.LeftBottom) != 0 ? innerRadius : 0,
                TopRight = (this.AngularPosition & (int)CornersFlag.RightTop) != 0 ? innerRadius : 0,
                BottomRight = (this.AngularPosition & (int)CornersFlag.RightBottom) != 0 ? innerRadius : 0,
            };
        }

        public Position CornerModulePosition(double cornerRadius, CornersFlag flag)
        {
            // Flags are tested in the order LeftTop, RightTop, LeftBottom, so Top (6) yields the
            // left-top position; RightBottom, or no corner flag, falls through to the right-bottom
            // case.
            if ((flag & CornersFlag.LeftTop) != 0)
            {
                // With the left-top corner at (0, 100) and radius 10 the result is (0, 90);
                // right-top at (200, 100) gives (190, 90).
                return new Position(this.LeftTop.X, this.LeftTop.Y - cornerRadius);
            }
            if ((flag & CornersFlag.RightTop) != 0)
            {
                return new Position(RightTop.X - cornerRadius, RightTop.Y - cornerRadius);
            }
            if ((flag & CornersFlag.LeftBottom) != 0)
            {
                return new Position(LeftBottom.X, LeftBottom.Y);
            }
            return new Position(RightBottom.X - cornerRadius, RightBottom.Y);
        }

        public Position GetDifinitionPosition(BlockTemplate template, double cornerRadius)
        {
            // With neither top corner angular, the result sits template height below the top-left
            // corner; otherwise the radius is subtracted too: Y 100, height 30 and radius 10 give
            // 70 or 60.
            if ((this.AngularPosition & (int)CornersFlag.LeftTop) == 0 &&
                (this.AngularPosition & (int)CornersFlag.RightTop) == 0)
                return new Position(this.LeftTop.X, this.LeftTop.Y - template.Height); 
            else
                return new Position(this.LeftTop.X, this.LeftTop.Y - (template.Height + cornerRadius));

        }

        public Position ToRelative(Position posAbsolute)
        {
            // Inverse of ToAbsolute: both offset by the left-bottom corner.
            return new Position(posAbsolute - LeftBottom);
        }

        public Position ToAbsolute(Position posRelative)
        {
            return new Position(this.LeftBottom + posRelative);
        }
    }

    public class SortSectionComparer : IComparer<SectionKey>
    {
        public int Compare(SectionKey x, SectionKey y)
        {
            // Keys with equal hash codes compare as equal, and the order follows SectionKey's
            // GetHashCode.
            return x.GetHashCode().CompareTo(y.GetHashCode());
        }
    }
}
