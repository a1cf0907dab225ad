/*
 * Builds a drawing for the model in a template, places a front view with projected and axonometric
 * views around it, and fits the sheet scale and view positions to the paper. NormalDrawingBuilder
 * is a chaining builder whose state (_swApp, _doc, _drawingDoc, _logger) comes from its base
 * class. CreateDrawingByTemplate must run first, because the other instance methods return early
 * while _drawingDoc is null. CreateViews then hands the new drawing to
 * DrawingUpdater.UpdateDrawing with isCreate set. SetViewScaleAndPosition builds a
 * NormalDrawingCalculator, which splits the views into axonometric and normal ones, computes a
 * scale and, only when creating, lays the views out on a grid around the front view.
 */
using GalroLio.Sw.Utils;
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;
using System;
using System.Collections.Generic;
using System.Linq;
using Xarial.XCad.SolidWorks;

namespace GalroLio.Sw.DrawingBuilder
{
    /// <summary>
    /// Every builder method returns this, so calls can be chained after CreateDrawingByTemplate.
    /// </summary>
    public class NormalDrawingBuilder : DrawingBuilder
    {
        public NormalDrawingBuilder(ISldWorks swApp, IModelDoc2 doc) : base(swApp, doc)
        {
        }

        /// <summary>
        /// Stores the document from the base CreateDrawing in _drawingDoc, and the later builder
        /// steps depend on that field.
        /// </summary>
        public NormalDrawingBuilder CreateDrawingByTemplate(string templatePathName, string savePathName = null)
        {
            //创建Drawing
            _drawingDoc = CreateDrawing(_swApp, templatePathName, savePathName);
            //放大至合适尺寸
            _drawingDoc.ViewZoomtofit2();
            return this;
        }

        /// <summary>
        /// Does nothing until a drawing exists, and otherwise passes the dictionary and count
        /// unchanged to AddCustomPropertiesWithCount.
        /// </summary>
        internal NormalDrawingBuilder InjectCustomProperties(Dictionary<string, string> injectCusProperties, int count)
        {
            if (_drawingDoc == null)
                return this;

            AddCustomPropertiesWithCount(_drawingDoc, injectCusProperties, count);
            return this;
        }

        /// <summary>
        /// Every unfolded projection is made from the currently selected view, so the parent view
        /// is selected again by name before each CreateUnfoldedViewAt3 call. The offsets are in
        /// metres on the sheet; final positions are left to the update step.
        /// </summary>
        public NormalDrawingBuilder CreateViews()
        {
            if (_drawingDoc == null)
                return this;

            // 禁用自动修补图形功能
            _swApp.SetUserPreferenceIntegerValue((int)swUserPreferenceIntegerValue_e.swAutomaticallyPatchViews, (int)swAutoPatch_e.swAutoPatch_DoNotEvaluate);

            //创建六个标准视图
            var drawingDoc = (IDrawingDoc)_drawingDoc;
            if (drawingDoc.GetCurrentSheet() == null)
                throw new NullReferenceException("缺少创建视图的图纸");

            // Views can only be inserted while the sheet, not a view, is being edited.
            if (!drawingDoc.GetEditSheet())
                drawingDoc.EditSheet();


            //前视图
            var mainView = drawingDoc.CreateDrawViewFromModelView3(_doc.GetPathName()
                , "*前视", 0.1, 0.15, 0);
            if (mainView == null)
                throw new InvalidOperationException("前视图创建失败。");

            // The front view's name and outline are read once, and the top, right, left and bottom
            // projections are placed 0.05 m beyond its edges.
            var name = mainView.GetName2();
            var outLine = mainView.GetOutLineEx();
            drawingDoc.ActivateView(name);
            _drawingDoc.Extension.SelectByID2(name, "DRAWINGVIEW", 0, 0, 0, false, 0, null, 0);
            //上视图
            drawingDoc.CreateUnfoldedViewAt3(outLine.Center.X, outLine.YMax + 0.05, 0, false);

            //右视图
            _drawingDoc.Extension.SelectByID2(name, "DRAWINGVIEW", 0, 0, 0, false, 0, null, 0);
            // The right view is kept so that a further projection can be made from it.
            var rightView = drawingDoc.CreateUnfoldedViewAt3(outLine.XMax + 0.05, outLine.Center.Y, 0, false);

            //左视图
            _drawingDoc.Extension.SelectByID2(name, "DRAWINGVIEW", 0, 0, 0, false, 0, null, 0);
            drawingDoc.CreateUnfoldedViewAt3(outLine.XMin - 0.05, outLine.Center.Y, 0, false);

            //下视图
            _drawingDoc.Extension.SelectByID2(name, "DRAWINGVIEW", 0, 0, 0, false, 0, null, 0);
            drawingDoc.CreateUnfoldedViewAt3(outLine.Center.X, outLine.YMin - 0.05, 0, false);

            //计算右视图的最右边（用作放置轴侧视图）
            outLine = rightView.GetOutLineEx();
            _drawingDoc.Extension.SelectByID2(rightView.GetName2(), "DRAWINGVIEW", 0, 0, 0, false, 0, null, 0);
            // Projected from the right view and placed 0.05 m past its right edge, this gives a
            // fifth view in the front row.
            var additionView = drawingDoc.CreateUnfoldedViewAt3(outLine.XMax + 0.05, outLine.Center.Y, 0, false);

            //轴侧图
            outLine = additionView.GetOutLineEx();
            _drawingDoc.Extension.SelectByID2(additionView.GetName2(), "DRAWINGVIEW", 0, 0, 0, false, 0, null, 0);
            // Placed 0.1 m right of and below the last view's centre, a diagonal projection is
            // produced. The name 轴侧1 lets IsAxonometricView and FindViewByName recognise it later.
            var isoView = drawingDoc.CreateUnfoldedViewAt3(outLine.Center.X + 0.1, outLine.Center.Y - 0.1, 0, false);
            isoView.SetName2("轴侧1");

            //等轴测图
            isoView = drawingDoc.CreateDrawViewFromModelView3(_doc.GetPathName(), "*等轴测", 0, 0, 0);
            isoView.SetName2("轴侧2");

            // The rebuild runs before UpdateDrawing so that the new views have outlines to
            // measure.
            _drawingDoc.ForceRebuild3(false);

            DrawingUpdater.UpdateDrawing(app: _swApp, doc: _drawingDoc, isCreate: true, logger: _logger);

            return this;
        }

        /// <summary>
        /// 设置图纸比例和视图位置
        /// </summary>
        /// <param name="sheet">特定图纸</param>
        /// <param name="margin">页边距</param>
        /// <param name="views">图纸视图</param>
        /// <param name="isCreate">是否为创建动作。如果为更新动作，则会忽略位置设置</param>
        /// <remarks>提供给更新图纸使用。</remarks>
        public static void SetViewScaleAndPosition(Sheet sheet, Margin margin, IView[] views, bool isCreate = true)
        {
            // An empty array leaves the sheet untouched; a null array would throw here.
            if (views.Length == 0)
                return;

            var sheetProperties = sheet.GetPropertiesEx();
            // The constructor already changes the views (sheet-scale linking and display mode),
            // even if the scale is later not applied.
            var calculator = new NormalDrawingCalculator(sheetProperties, margin, views);

            // The pair is a ratio, for example (1, 2.5) for 1:2.5.
            var (x, y) = calculator.CalculateScale();
            // If SetScale fails, the sheet properties are written again with only the scale
            // changed.
            if (!sheet.SetScale(x, y, false, false))
                sheet.SetProperties(sheetProperties.PaperSize, sheetProperties.TemplateIn, x, y, sheetProperties.FirstAngle, sheetProperties.Width, sheetProperties.Height);

            // On update the scale is refitted, but view positions are left as they are.
            if (!isCreate)
                return;

            calculator.CalculatePosition();
        }
    }

    /// <summary>
    /// Holds the sheet size, margins and the views split into axonometric and normal sets. Both
    /// CalculateScale and CalculatePosition measure the views through GetOutLineEx.
    /// </summary>
    internal sealed class NormalDrawingCalculator
    {
        private readonly SheetProperties sheetProperties;
        private readonly Margin margin;

        /// <summary>
        /// 图纸左可用宽度
        /// </summary>
        public double SpareWidth => sheetProperties.Width - margin.HorMargin;

        /// <summary>
        /// 图纸上可用高度
        /// </summary>
        public double SpareHeight => sheetProperties.Height - margin.VecMargin;

        /// <summary>
        /// 尺寸线条线间距
        /// </summary>
        private static readonly double S_DimensionGap = 0.01;

        /// <summary>
        /// 图纸上现有的所有视图图形
        /// </summary>
        private readonly IView[] allViews;

        /// <summary>
        /// 图纸上现有的非轴测视图图形
        /// </summary>
        private readonly IView[] normalViews;

        /// <summary>
        /// 图纸上现有的轴测视图图形
        /// </summary>
        private readonly IView[] axonometricViews;

        /// <summary>
        /// The two view subsets are disjoint and together hold every view. Each view is first
        /// linked to the sheet scale, and CalculateScale later unlinks the axonometric ones.
        /// </summary>
        public NormalDrawingCalculator(SheetProperties sheetProperties, Margin margin, IView[] views)
        {
            this.sheetProperties = sheetProperties;
            this.margin = margin;
            this.allViews = views;
            this.axonometricViews = views.Where(IsAxonometricView).ToArray();
            this.normalViews = views.Where(v => !IsAxonometricView(v)).ToArray();

            // 先按照视图图纸比例与图纸比例不一致来进行处理
            foreach (IView view in views)
            {
                view.UseSheetScale = 1;
                view.SetDisplayMode(2);
            }
        }

        /// <summary>
        /// 判断视图是否为轴测视图
        /// </summary>
        private static bool IsAxonometricView(IView view)
        {
            if (view.IsFlatPatternView())
                return false;

            if ((view.GetOrientationName() ?? string.Empty).Contains("轴测"))
                return true;

            var viewName = view.GetName2() ?? string.Empty;
            if (viewName.Contains("轴侧") || viewName.Contains("轴测"))
                return true;

            // 视图方向未接近任一坐标轴时视为轴测视图
            if (view.GetViewXform() is double[] xform && xform.Length >= 9)
            {
                var xDirection = Math.Abs(xform[6]);
                var yDirection = Math.Abs(xform[7]);
                var zDirection = Math.Abs(xform[8]);
                if (Math.Max(xDirection, Math.Max(yDirection, zDirection)) < 0.9)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// 计算视图图纸适合比例
        /// </summary>
        public (double, double) CalculateScale()
        {
            // Normal views are treated as one row, so widths add up while heights take the
            // maximum. Axonometric sizes are halved because only half of each is counted past the
            // view centre.
            var outLines = normalViews.Select(v => v.GetOutLineEx()).ToArray();
            var axonometricOutLines = axonometricViews.Select(v => v.GetOutLineEx()).ToArray();

            double normalViewsWidth = outLines.Length == 0 ? 0 : outLines.Sum(o => o.Width);                                      // 非轴测视图的宽度总和
            double normalViewsHeight = outLines.Length == 0 ? 0 : outLines.Max(o => o.Height);                                    // 非轴测视图的最大高度
            double axonometricViewsWidth = axonometricOutLines.Length == 0 ? 0 : (axonometricOutLines.Sum(o => o.Width) / 2);     // 轴测视图的宽度(除以2,以视图中心位置计)
            double axonometricViewsHeight = axonometricOutLines.Length == 0 ? 0 : (axonometricOutLines.Max(o => o.Height) / 2);   // 轴测视图的高度(除以2,以视图中心位置计)

            // The count is one less than the number of views, never negative, and gives the number
            // of gaps between neighbours.
            int viewCount = Math.Max((normalViews.Length + axonometricViews.Length - 1), 0);                                     // 需要间距的元素个数
            
            // 宽度方向上的需求, 首先根据视图数量乘以间距得到总间距需求(一般为左右两边视图间的总间距,如果多余2个时还需要上下视图间间距相加)
            // 再将图形宽度需求, 图纸边界间距(默认为一个间距)，与总间距需求加起来，得到宽度需求
            double spaceSumedWidthNeed = normalViewsWidth + axonometricViewsWidth + S_DimensionGap * (viewCount + 3);

            // 高度方向上的需求, 
            var topView = FindViewByOrientation("*上视");
            var frontView = FindViewByOrientation("*前视");
            var bottomView = FindViewByOrientation("*下视");
            double spaceSumedHeightNeed;
            // The height need stacks the top, front and bottom rows. The bottom row is as tall as
            // the taller of the bottom view and half the axonometric height, and 0.1 is added for
            // spacing.
            if (topView != null && frontView != null && bottomView != null)
            {
                // 三视图都存在
                var topOutLine = topView.GetOutLineEx();
                var frontOutLine = frontView.GetOutLineEx();
                var bottomOutLine = bottomView.GetOutLineEx();

                spaceSumedHeightNeed = topOutLine.Height + frontOutLine.Height + Math.Max(bottomOutLine.Height, axonometricViewsHeight) + S_DimensionGap * 6 + S_DimensionGap * 4;
                // S_DimensionGap * 6: 3个视图的左右两边总空间, S_DimensionGap * 4: 3个视图的上下两边总空间, 
            }
            else if (topView != null && frontView != null)
            {
                // 只有前视图和上视图
                var topOutLine = topView.GetOutLineEx();
                var frontOutLine = frontView.GetOutLineEx();

                spaceSumedHeightNeed = topOutLine.Height + frontOutLine.Height + axonometricViewsHeight + S_DimensionGap * 6 + S_DimensionGap * 4;
            }
            else if (frontView != null && bottomView != null)
            {
                // 只有前视图和下视图
                var frontOutLine = frontView.GetOutLineEx();
                var bottomOutLine = bottomView.GetOutLineEx();
                // With only front and bottom views, one row fewer is stacked and the spacing drops
                // to 0.07.
                spaceSumedHeightNeed = frontOutLine.Height + Math.Max(bottomOutLine.Height, axonometricViewsHeight) + S_DimensionGap * 4 + S_DimensionGap * 3;
            }
            else
            {
                // 没有前视图和上视图
                spaceSumedHeightNeed = Math.Max(normalViewsHeight, axonometricViewsHeight) + S_DimensionGap * 4 + S_DimensionGap * 3;
            }

            double xScale = SpareWidth / spaceSumedWidthNeed;
            double yScale = SpareHeight / spaceSumedHeightNeed;

            // The smaller of the two ratios is used, so the layout fits both directions. For
            // example, SpareWidth 0.4 over a need of 0.69 gives 0.58.
            var scale = Math.Min(xScale, yScale);
            
            // Axonometric views get half the sheet scale. Because the test on xRatio already
            // covers every scale below 2, any such scale gives 1 : 2/scale; for example, scale
            // 0.58 gives (1, 3.45), while scale 3 gives (1.5, 1).
            if (axonometricViews.Length != 0) // 图纸中存在轴测视图
            {
                #region 如果图纸比例小于1,轴测视图比例需要重新计算
                var xRatio = scale / 2;  //一半给比例
                var yRatio = 1.0;  //另一半给占比
                if (scale < 1.0 || xRatio < 1.0)  
                {
                    xRatio = 1.0;
                    yRatio = 1.0 / scale * 2;
                }
                #endregion

                foreach (var axonometricView in axonometricViews)
                {
                    // With UseSheetScale at 0, the ScaleRatio written next stays in force when the
                    // sheet scale changes afterwards.
                    axonometricView.UseSheetScale = 0;   // 不再链接于图纸比例, 如果是这样, 会以图纸比例为视图比例
                    axonometricView.ScaleRatio = new double[] { Math.Round(xRatio, 2), Math.Round(yRatio, 2) }; // UseSheetScale为0,直接设置视图比例
                }
            }

            // Scales below 1 are turned into a reduction ratio: 0.58 becomes (1, 1.72), while 2.3
            // stays (2.3, 1). Both parts are rounded to two decimals.
            var xModelRatio = scale;
            var yModelRatio = 1d;
            if (scale < 1.0)
            {
                xModelRatio = 1.0;
                yModelRatio = 1.0 / scale;
            }

            return (Math.Round(xModelRatio, 2), Math.Round(yModelRatio, 2));
        }

        /// <summary>
        /// 计算视图位置
        /// </summary>
        /// <remarks>仅在创建图纸时有效</remarks>
        public void CalculatePosition()
        {
            var frontView = FindViewByOrientation("*前视");
            var topView = FindViewByOrientation("*上视");
            var rightView = FindViewByOrientation("*右视");
            var leftView = FindViewByOrientation("*左视");
            var bottomView = FindViewByOrientation("*下视");
            var backView = FindViewByOrientation("*后视");
            // If no view has the names 轴侧2 or 轴侧, isoView2 is null. isoView1 then falls back to
            // the first axonometric view other than isoView2.
            var isoView2 = FindViewByName("轴侧2") ?? FindViewByName("轴侧"); // 回退到直接名为"轴侧"的视图
            var isoView1 = FindViewByName("轴侧1") ?? axonometricViews.FirstOrDefault(v => v != isoView2);

            if (frontView == null)
                return;
            
            var frontOutLine = frontView.GetOutLineEx();
            // An outline of a missing view is a default value, and every later use is guarded by a
            // null check on that view.
            var topOutLine = topView?.GetOutLineEx() ?? default;
            var rightOutLine = rightView?.GetOutLineEx() ?? default;
            var leftOutLine = leftView?.GetOutLineEx() ?? default;
            var bottomOutLine = bottomView?.GetOutLineEx() ?? default;
            var backOutLine = backView?.GetOutLineEx() ?? default;
            var isoView1OutLine = isoView1?.GetOutLineEx() ?? default;
            var isoView2OutLine = isoView2?.GetOutLineEx() ?? default;

            double validWidth = 0;
            int startPointIndex = 0;
            // Sums the widths of the views present in the front row and counts them.
            foreach (var item in new OutLine?[] { leftView != null ? leftOutLine : null,
                frontOutLine, rightView != null ? rightOutLine : null, backView != null ? backOutLine : null })
            {
                if (item.HasValue)
                {
                    validWidth += item.Value.Width;
                    startPointIndex++;
                }
            }

            double validHeight = 0;
            int horPointEndIndex = 0; // 记录左右视图结束位置
            // The row count covers the top view, the front view, and a bottom row that exists if
            // either the bottom view or isoView2 exists.
            if(topView != null)
            {
                validHeight += topOutLine.Height;
                horPointEndIndex++;
            }
            validHeight += frontOutLine.Height;
            horPointEndIndex++;
            if(bottomView != null || isoView2 != null)
            {
                //用确定的isoView2的高度，比不保险的bottomView的高度大
                validHeight += Math.Max(bottomView != null ? bottomOutLine.Height : 0
                    , isoView2 != null ? isoView2OutLine.Height : 0);
                horPointEndIndex++;
            }
            // Spare space is divided into one more share than there are views, with at least 2
            // shares. For example, left, front and right views of widths 0.1, 0.15 and 0.1 on a
            // SpareWidth of 0.6 give (0.6 − 0.35) / 4 = 0.0625 per gap.
            int hWeightCount = Math.Max((startPointIndex + 1), 2); //权重值,用于计算视图(比如主视图和上视图)分布的正中位置,如果没有三视图之外的视图的话,那么权重值为2,当有左视图时在x轴需要3份
            int vWeightCount = Math.Max((horPointEndIndex + 1), 2);
            double hDiffer = (SpareWidth - validWidth) / hWeightCount; //可以简单理解为两头多余的边空间
            double vDiffer = (SpareHeight - validHeight) / vWeightCount;

            //主视图起点计算
            double frontViewStartPointY;
            // The first centre in the row is the left view's when one exists, otherwise the front
            // view's, one gap in from the left margin.
            if (leftView != null)
            {
                frontViewStartPointY = margin.Left + hDiffer + leftOutLine.Width / 2;
            }
            else
            {
                frontViewStartPointY = margin.Left + hDiffer + frontOutLine.Width / 2;
            }

            // From the top margin the code steps down one gap, then the top view plus a second gap
            // when there is one, then half the front height to reach the front centre.
            double frontViewStartPointZ = sheetProperties.Height - margin.Top
                - (topView != null ? (topOutLine.Height + (vDiffer * 2)) : vDiffer) - (frontOutLine.Height / 2);

            //标准三视图设置
            #region 标准前视图
            double frontViewRealPointY;  //前视图实际Y轴位置，在左视图存在时，需要重新计算
            if (leftView != null)
            { 
                //leftOutLine.Width / 2 + hDiffer + frontOutLine.Width / 2 等于前视图实际的X轴位置
                frontViewRealPointY = frontViewStartPointY + leftOutLine.Width / 2 + hDiffer + frontOutLine.Width / 2;
            }
            else
            {
                frontViewRealPointY = frontViewStartPointY;
            }

            frontView.Position = new double[] { frontViewRealPointY, frontViewStartPointZ};
            #endregion

            if (leftView != null)
            {
                leftView.Position = new double[] { frontViewStartPointY, frontViewStartPointZ }; // 左视图位置
            }

            if (topView != null)
            {
                topView.Position = new double[] { frontViewRealPointY, frontViewStartPointZ + frontOutLine.Height / 2 + vDiffer + topOutLine.Height / 2 }; // 上视图位置
            }

            if (bottomView != null)
            {
                // The bottom view is centred in a row as tall as the taller of the bottom view and
                // isoView2, so both share one centre line.
                bottomView.Position = new double[] { frontViewRealPointY, frontViewStartPointZ - frontOutLine.Height / 2 - vDiffer - Math.Max(bottomOutLine.Height, isoView2 != null ? isoView2OutLine.Height : 0) / 2 }; // 下视图位置
            }

            // Computed even without a right view, the value is used only if that view exists.
            var rightViewStartPointY = frontViewRealPointY + frontOutLine.Width / 2 + hDiffer + rightOutLine.Width / 2;
            if (rightView != null)
            {
                rightView.Position = new double[] { rightViewStartPointY, frontViewStartPointZ }; // 右视图位置
            }

            // The back view follows the right view when one exists, otherwise the front view,
            // after one more gap.
            var backViewStartPointY = (rightView != null ? rightViewStartPointY + rightOutLine.Width / 2 : frontViewRealPointY + frontOutLine.Width / 2) + hDiffer + backOutLine.Width / 2;
            if (backView != null)
            {
                backView.Position = new double[] { backViewStartPointY, frontViewStartPointZ }; // 后视图位置
            }

            var bottomViewPosition = bottomView != null ? bottomView.Position as double[] : null;
            // The axonometric row reuses the bottom view's vertical centre just set, or is
            // computed the same way when there is no bottom view.
            double axonometricViewZ = bottomViewPosition != null ? bottomViewPosition[1] : frontViewStartPointZ 
                - frontOutLine.Height / 2 - vDiffer - (isoView2 != null ? isoView2OutLine.Height / 2 : 0);  // 添加倒数第二行的视图位置
            if (isoView2 != null || isoView1 != null)
            {
                var bottomPointX = bottomView != null ? ((double[])bottomView.Position)[0] + bottomOutLine.Width / 2 : frontViewRealPointY + frontOutLine.Width / 2;
                var rightPointX = sheetProperties.Width - margin.Right;
                var isoViewWidths = (isoView2 != null ? isoView2OutLine.Width : 0) + (isoView1 != null ? isoView1OutLine.Width : 0);
                // The free width between the bottom view's right edge (or the front view's) and
                // the right margin is split into 3 gaps for two views or 2 for one. For example,
                // 0.3 to 0.8 with two views of width 0.1 gives gaps of 0.1 and centres at 0.45 and
                // 0.65.
                var isoDiffer = (rightPointX - bottomPointX - isoViewWidths) / ((isoView1 != null && isoView2 != null) ? 3 : 2);
                if (isoView2 != null)
                {
                    var isoView2PointX = bottomPointX + isoDiffer + isoView2OutLine.Width / 2;
                    isoView2.Position = new double[] { isoView2PointX, axonometricViewZ };
                    if (isoView1 != null)
                    {
                        var isoView1PointX = isoView2PointX + isoView2OutLine.Width / 2 + isoDiffer + isoView1OutLine.Width / 2;
                        isoView1.Position = new double[] { isoView1PointX, axonometricViewZ };
                        // After both views are placed, isoView2 is aligned to the bottom of
                        // isoView1.
                        isoView2.AlignWithView((int)swAlignViewTo_e.swAlignViewBottom, (View)isoView1);
                    }
                }
                else if (isoView1 != null)
                {
                    var isoView1PointX = bottomPointX + isoDiffer + isoView1OutLine.Width / 2;
                    isoView1.Position = new double[] { isoView1PointX, axonometricViewZ };
                }
            }
        }

        /// <summary>
        /// 根据方向查找视图
        /// </summary>
        /// <param name="orientationName">方向名称(*开头有优先搜索含默认指定方向名称的视图)</param>
        private IView FindViewByOrientation(string orientationName)
        {
            var namedView = allViews.FirstOrDefault(v => (v.GetOrientationName() ?? string.Empty) == orientationName);
            if (namedView != null)
                return namedView;

            var frontView = allViews.FirstOrDefault(v => (v.GetOrientationName() ?? string.Empty) == "*前视");
            if (frontView == null)
                return null;

            var frontOutline = frontView.GetOutLineEx();
            var frontCenter = frontOutline.Center;
            var tolerance = 1e-3; // 1 mm 容差, 单位: m
            var candidateViews = normalViews.Where(v => v != frontView).ToArray();

            return orientationName switch
            {
                "*下视" => candidateViews.FirstOrDefault(v => {
                    var center = v.GetOutLineEx().Center;
                    return center.Y < frontCenter.Y - tolerance && Math.Abs(center.X - frontCenter.X) < frontOutline.Width;
                }),
                "*右视" => candidateViews.Where(v => {
                    var center = v.GetOutLineEx().Center;
                    return center.X > frontCenter.X + tolerance && Math.Abs(center.Y - frontCenter.Y) < frontOutline.Height;
                }).OrderBy(v => v.GetOutLineEx().Center.X).FirstOrDefault(),
                "*上视" => candidateViews.FirstOrDefault(v => {
                    var center = v.GetOutLineEx().Center;
                    return center.Y > frontCenter.Y + tolerance && Math.Abs(center.X - frontCenter.X) < frontOutline.Width;
                }),
                "*左视" => candidateViews.Where(v => {
                    var center = v.GetOutLineEx().Center;
                    return center.X < frontCenter.X - tolerance && Math.Abs(center.Y - frontCenter.Y) < frontOutline.Height;
                }).OrderByDescending(v => v.GetOutLineEx().Center.X).FirstOrDefault(),
                "*后视" => candidateViews.Where(v => {
                    var center = v.GetOutLineEx().Center;
                    return center.X > frontCenter.X + frontOutline.Width && Math.Abs(center.Y - frontCenter.Y) < frontOutline.Height;
                }).OrderBy(v => v.GetOutLineEx().Center.X).Skip(1).FirstOrDefault(),
                _ => null, // 其它方向的视图都无法判断
            };
        }

        /// <summary>
        /// Compares view names exactly, treating a null name as empty, and returns the first match
        /// or null.
        /// </summary>
        private IView FindViewByName(string viewName)
        {
            return allViews.FirstOrDefault(v => (v.GetName2() ?? string.Empty) == viewName);
        }
    }
}
