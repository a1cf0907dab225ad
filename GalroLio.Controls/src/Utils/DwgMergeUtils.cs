/*
 * Places several DWG drawings side by side in one new document using ACadSharp. Merge reads every
 * file, measures each drawing with GetBox, and copies its styles, layers and entities into the
 * merged document. Entities are shifted along X so each drawing starts where the previous one's
 * width ends. Table entries are matched by name, so the first drawing that defines a name supplies
 * it for all later ones, and Y coordinates are never changed.
 */
using ACadSharp;
using ACadSharp.Entities;
using ACadSharp.IO;
using ACadSharp.Objects;
using ACadSharp.Tables;
using CSMath;
using System;
using System.Collections.Generic;
using System.Linq;

namespace GalroLio.Controls.Utils
{
    public static class DwgMergeUtils
    {
        /// <summary>
        /// 获取图纸范围
        /// </summary>
        /// <param name="dwgFile"></param>
        /// <returns></returns>
        public static BoundingBox GetBox(string dwgFile)
        {
            return GetBox(DwgReader.Read(dwgFile));
        }

        public static CadDocument Merge(List<string> files, ACadVersion? cadVersion = ACadVersion.AC1024)
        {
            //读取图纸
            var cadDocuments = files.Select(p => DwgReader.Read(p)).ToList();
            // cadVersion defaults to AC1024, so the lowest version among the inputs is used only
            // when a caller passes null explicitly.
            cadVersion ??= cadDocuments.Min(p => p.Header.Version);

            var mergedDoc = new CadDocument();
            mergedDoc.Header.Version = cadVersion.Value;
            double offsetX = 0; //用于控制每个DWG图纸合并的水平偏移
            double? offsetY = default; //用于标记是否已记录首张图纸的起点
            foreach (var doc in cadDocuments)
            {
                // GetBox counts only polylines and lines, so other entities may reach past the
                // width used for spacing.
                var box = doc.GetBox();
                // Only the first drawing sets the start, and its left edge becomes the first
                // offsetX, so that drawing is not moved. Example: boxes spanning X 10..110 and
                // then -5..45 give shifts of 0 and 115, so the second drawing occupies 110..160.
                if (!offsetY.HasValue)
                {
                    offsetX = box.Min.X;
                    offsetY = box.Min.Y;
                }
                Merge(mergedDoc, offsetX - box.Min.X, doc); //图纸左边界移到偏移处
                // The full box width is added, so drawings touch with no gap between them.
                offsetX += box.Max.X - box.Min.X; //每次偏移一个图纸宽度
            }

            return mergedDoc;
        }

        /// <summary>
        /// Copies one drawing into mergedDoc, translating each entity by x. Line types, multiline
        /// styles, dimension styles and text styles are copied first so that entity styles can be
        /// resolved by name afterwards. A name already present keeps its existing definition.
        /// </summary>
        private static void Merge(CadDocument mergedDoc, double x, CadDocument doc)
        {
            //合并线类型
            foreach (var lineType in doc.LineTypes)
            {
                if (!mergedDoc.LineTypes.Contains(lineType.Name))
                {
                    mergedDoc.LineTypes.Add(lineType.Clone() as LineType);
                }
            }

            foreach (var mlineStyle in doc.MLineStyles)
            {
                if (mergedDoc.MLineStyles.Any(p => p.Name == mlineStyle.Name)) continue;
                mergedDoc.MLineStyles.Add(mlineStyle.Clone() as MLineStyle);
            }

            foreach (var dimensionStyle in doc.DimensionStyles)
            {
                if (!mergedDoc.DimensionStyles.Contains(dimensionStyle.Name))
                {
                    mergedDoc.DimensionStyles.Add(dimensionStyle.Clone() as DimensionStyle);
                }
            }

            foreach (var textStyle in doc.TextStyles)
            {
                if (!mergedDoc.TextStyles.Contains(textStyle.Name))
                {
                    mergedDoc.TextStyles.Add(textStyle.Clone() as TextStyle);
                }
            }

            foreach (var entity in doc.Entities)
            {
                // Solid entities are never copied into the merged document.
                if (entity is Solid)
                {
                    continue;
                }

                // Layers are added from entities as they are met, so only layers used by copied
                // entities are taken from each drawing.
                if (!mergedDoc.Layers.Contains(entity.Layer.Name))
                {
                    mergedDoc.Layers.Add(entity.Layer.Clone() as Layer);
                }

                var clone = entity.Clone() as Entity;
                // Points the clone at the merged document's layer of the same name rather than the
                // source one, so each copied entity refers to an entry in mergedDoc's layer table.
                clone.Layer = mergedDoc.Layers[entity.Layer.Name];

                ApplyTranslation(clone, x);

                // Style names are read from the source entity; the lookup relies on the style
                // tables merged above.
                if (clone is Dimension dim)
                {
                    dim.Style = mergedDoc.DimensionStyles[((Dimension)entity).Style.Name];
                }
                else if (clone is MText text)
                {
                    text.Style = mergedDoc.TextStyles[((MText)entity).Style.Name];
                }

                mergedDoc.Entities.Add(clone);
            }
        }

        /// <summary>
        /// Shifts the X of each defining point and keeps Y and Z. An Insert moves only its
        /// insertion point, and entity types not matched here stay where they are.
        /// </summary>
        private static void ApplyTranslation(Entity entity, double offsetX)
        {
            if (entity is Line l)
            {
                l.StartPoint = new XYZ(l.StartPoint.X + offsetX, l.StartPoint.Y, l.StartPoint.Z);
                l.EndPoint = new XYZ(l.EndPoint.X + offsetX, l.EndPoint.Y, l.EndPoint.Z);
            }
            else if (entity is MText mtext)
            {
                mtext.InsertPoint = new XYZ(mtext.InsertPoint.X + offsetX, mtext.InsertPoint.Y, mtext.InsertPoint.Z);
            }
            else if (entity is Spline spline)
            {
                // Only control points are shifted.
                for (int i = 0; i < spline.ControlPoints.Count; i++)
                {
                    var cp = spline.ControlPoints[i];
                    spline.ControlPoints[i] = new XYZ(cp.X + offsetX, cp.Y, cp.Z);
                }
            }
            else if (entity is Arc arc)
            {
                arc.Center = new XYZ(arc.Center.X + offsetX, arc.Center.Y, arc.Center.Z);
            }
            else if (entity is Dimension dim)
            {
                dim.InsertionPoint = new XYZ(dim.InsertionPoint.X + offsetX, dim.InsertionPoint.Y, dim.InsertionPoint.Z);
                dim.DefinitionPoint = new XYZ(dim.DefinitionPoint.X + offsetX, dim.DefinitionPoint.Y, dim.DefinitionPoint.Z);
                dim.TextMiddlePoint = new XYZ(dim.TextMiddlePoint.X + offsetX, dim.TextMiddlePoint.Y, dim.TextMiddlePoint.Z);
            }
            else if (entity is Insert insert)
            {
                insert.InsertPoint = new XYZ(insert.InsertPoint.X + offsetX, insert.InsertPoint.Y, insert.InsertPoint.Z);
            }
            else if (entity is Solid solid)
            {
                solid.FirstCorner = new XYZ(solid.FirstCorner.X + offsetX, solid.FirstCorner.Y, solid.FirstCorner.Z);
                solid.SecondCorner = new XYZ(solid.SecondCorner.X + offsetX, solid.SecondCorner.Y, solid.SecondCorner.Z);
                solid.ThirdCorner = new XYZ(solid.ThirdCorner.X + offsetX, solid.ThirdCorner.Y, solid.ThirdCorner.Z);
                solid.FourthCorner = new XYZ(solid.FourthCorner.X + offsetX, solid.FourthCorner.Y, solid.FourthCorner.Z);
            }
            else if (entity is Circle circle)
            {
                circle.Center = new XYZ(circle.Center.X + offsetX, circle.Center.Y, circle.Center.Z);
            }
            else if (entity is Ellipse elp)
            {
                elp.Center = new XYZ(elp.Center.X + offsetX, elp.Center.Y, elp.Center.Z);
            }
            else if (entity is IPolyline pl)
            {
                foreach (var vertex in pl.Vertices)
                {
                    vertex.Location = new XYZ(vertex.Location.X + offsetX, vertex.Location.Y, vertex.Location.Z);
                }
            }
            else if (entity is TextEntity txt)
            {
                txt.InsertPoint = new XYZ(txt.InsertPoint.X + offsetX, txt.InsertPoint.Y, txt.InsertPoint.Z);
            }
            else if (entity is Point point)
            {
                point.Location = new XYZ(point.Location.X + offsetX, point.Location.Y, point.Location.Z);
            }
        }

        /// <summary>
        /// Computes the X-Y extent from polyline vertices and line end points only, with Z fixed to
        /// 0. With none of these entities present, the box keeps Min at double.MaxValue and Max at
        /// double.MinValue.
        /// </summary>
        public static BoundingBox GetBox(this CadDocument cadDocument)
        {
            double minX = double.MaxValue;
            double minY = double.MaxValue;
            double maxX = double.MinValue;
            double maxY = double.MinValue;

            foreach (var entity in cadDocument.Entities)
            {
                if (entity is IPolyline pl)
                {
                    foreach (var vertex in pl.Vertices)
                    {
                        minX = Math.Min(vertex.Location[0], minX);
                        minY = Math.Min(vertex.Location[1], minY);
                        maxX = Math.Max(vertex.Location[0], maxX);
                        maxY = Math.Max(vertex.Location[1], maxY);
                    }
                }
                else if (entity is Line l)
                {
                    minX = Math.Min(l.StartPoint.X, minX);
                    minY = Math.Min(l.StartPoint.Y, minY);
                    maxX = Math.Max(l.StartPoint.X, maxX);
                    maxY = Math.Max(l.StartPoint.Y, maxY);
                    minX = Math.Min(l.EndPoint.X, minX);
                    minY = Math.Min(l.EndPoint.Y, minY);
                    maxX = Math.Max(l.EndPoint.X, maxX);
                    maxY = Math.Max(l.EndPoint.Y, maxY);
                }
            }

            return new BoundingBox(new XYZ(minX, minY, 0), new XYZ(maxX, maxY, 0));
        }
    }
}
