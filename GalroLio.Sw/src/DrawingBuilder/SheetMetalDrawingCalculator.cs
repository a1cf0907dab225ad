/*
 * Lays out the views of a sheet-metal drawing: it finds a common scale at which the views fit the
 * sheet's free area, then places each view on the sheet. The constructor splits the views into
 * axonometric and orthographic groups and puts every view on sheet scale. CalculateScale then
 * gives the axonometric views their own halved ratio and returns the ratio for the rest.
 * CalculatePosition reads the view outlines as they stand when it runs, so the positions reflect
 * whatever scale is in effect at that moment. Views are found by orientation name, falling back to
 * their position relative to the front view or to the axonometric group.
 */
using GalroLio.Sw.Utils;
using SolidWorks.Interop.sldworks;
using System;
using System.Linq;
using System.Windows;

namespace GalroLio.Sw.DrawingBuilder
{
    /// <summary>
    /// 钣金零件视图布局计算器。
    /// </summary>
    /// <remarks>
    /// 视图命名约定：由 <see cref="IView.GetOrientationName"/> 决定，值如下：
    /// <list type="bullet">
    ///   <item><b>*前视</b>  → 基准视图</item>
    ///   <item><b>*上视</b>  → 投影视图，位于基准视图<b>上方</b></item>
    ///   <item><b>*下视</b>  → 投影视图，位于基准视图<b>下方</b></item>
    ///   <item><b>*左视</b>  → 投影视图，位于基准视图<b>左方</b></item>
    ///   <item><b>*右视</b>  → 投影视图，位于基准视图<b>右方</b></item>
    /// </list>
    /// 可以通过上述属性名在图纸的 AllViews 数组中精准匹配目标视图，
    /// 无需依赖固定的视图顺序。也可使用 <see cref="IView.GetName2"/>
    /// 对视图名称进行匹配。
    /// </remarks>
    internal class SheetMetalDrawingCalculator
    {
        /// <summary>
        /// One gap of 0.015 between neighbouring views; CalculateScale adds several of these for
        /// dimension room, and CalculatePosition does not use it.
        /// </summary>
        private static readonly double S_DimensionGap = 15.0 / 1000;
        private readonly IView[] allViews;
        private readonly IView[] normalViews;
        private readonly IView[] axonometricViews;
        private readonly SheetProperties sheetProperties;
        private readonly Margin margin;
        /// <summary>
        /// Free area inside the margins; the scale fit divides this space and the layout shares it
        /// out among the gaps.
        /// </summary>
        public double SpareWidth => sheetProperties.Width - margin.HorMargin;
        public double SpareHeight => sheetProperties.Height - margin.VecMargin;

        public SheetMetalDrawingCalculator(SheetProperties sheetProperties, Margin margin, IView[] views)
        {
            this.sheetProperties = sheetProperties;
            this.margin = margin;
            allViews = views;
            // 按视图名称把轴侧/轴测视图和构建视图拆开；SolidWorks返回的视图名称可能因为
            // 语言或版本不同而不一致，所以这里同时检查 OrientationName 和 Name。
            axonometricViews = views.Where(IsAxonometricView).ToArray();
            // The two groups split the input between them, with every view in exactly one group;
            // flat-pattern views always land in normalViews because IsAxonometricView rejects them
            // first.
            normalViews = views.Where(v => !IsAxonometricView(v)).ToArray();

            foreach (var view in views)
            {
                // Every view starts on sheet scale; CalculateScale later switches the axonometric
                // views to their own ratio.
                view.UseSheetScale = 1; // 使用图纸比例
                view.SetDisplayMode(2);
            }
        }

        /// <summary>
        /// 判断视图是否为"轴测/轴侧"类视图（即非构建视图）。
        /// 优先使用 <see cref="IView.GetOrientationName"/> 的返回值中是否含有"轴测"字样；
        /// 再降级检查 <see cref="IView.GetName2"/> 中是否含有"轴侧"或"轴测"字样，
        /// 最后降级检查视图变换矩阵（构建视图的Z轴分量接近 1）。
        /// </summary>
        private static bool IsAxonometricView(IView view)
        {
            // Flat Pattern 视图不算轴测视图
            if (view.IsFlatPatternView())
            {
                // Tested first, so a flat pattern is never classed by its name or its matrix.
                return false;
            }
            var orientationName = view.GetOrientationName() ?? string.Empty;
            if (orientationName.Contains("轴测"))
            {
                return true;
            }

            var name = view.GetName2() ?? string.Empty;
            // 轴侧、轴测
            if (name.Contains("轴侧") || name.Contains("轴测"))
            {
                return true;
            }

            // 降级：通过视图矩阵判断，从而在 OrientationName 为空（如克隆视图）时仍能正确识别
            if (view.GetViewXform() is double[] xform && xform.Length >= 9)
            {
                // 矩阵第6、7、8元素（Z轴分量）绝对值的最大值小于 0.9，
                // 说明视图已旋转，不是纯构建视图
                {
                    // Example: trailing entries (0, 0, 1) give a maximum of 1, so the view counts
                    // as orthographic; entries of about (0.58, 0.58, 0.58) give 0.58 and count as
                    // axonometric. A transform shorter than nine entries skips this test and the
                    // view counts as orthographic.
                    var zAbsMax = Math.Max(Math.Abs(xform[6]),
                                           Math.Max(Math.Abs(xform[7]), Math.Abs(xform[8])));
                    if (zAbsMax < 0.9)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Finds the largest uniform scale at which the views plus their gaps fit the free area,
        /// and returns it as a two-number ratio in the same form as the ScaleRatio pairs set here,
        /// rounded to two places.
        /// </summary>
        public (double scale, double scale1) CalculateScale()
        {
            var outlines = normalViews.Select(v => v.GetOutLineEx()).ToArray();
            var axoOutlines = axonometricViews.Select(v => v.GetOutLineEx()).ToArray();
            var totalWidth = outlines.Length == 0 ? 0 : outlines.Sum(o => o.Width);
            var maxHeight = outlines.Length == 0 ? 0 : outlines.Max(o => o.Height);
            // Axonometric widths and heights are halved because those views are drawn at half the
            // main scale further down.
            var axoWidth = axoOutlines.Length == 0 ? 0 : axoOutlines.Sum(o => o.Width) / 2;
            var axoMaxHeight = axoOutlines.Length == 0 ? 0 : axoOutlines.Max(o => o.Height) / 2;

            // One gap between each pair of neighbouring views plus three more. For example, four
            // normal views and one axonometric view give 4 gaps, so the width grows by 7 × 0.015 =
            // 0.105.
            var vecCount = Math.Max(normalViews.Length + axonometricViews.Length - 1, 0);
            var width = totalWidth + axoWidth + S_DimensionGap * (vecCount + 3);
            var front = FindViewByOrientation("*前视");
            var down = FindViewByOrientation("*下视");
            // The height is the first row plus the taller of the down view and half the
            // axonometric height, plus seven gaps. Without a front view, the flat pattern (or else
            // the tallest normal view) stands in for the first row, and the tallest normal view
            // for the second.
            double height;
            if (front != null && down != null)
            {
                var frontOutline = front.GetOutLineEx();
                var downOutline = down.GetOutLineEx();
                height = frontOutline.Height + Math.Max(downOutline.Height, axoMaxHeight) + (S_DimensionGap * 4) + (S_DimensionGap * 3);
            }
            else if (front != null)
            {
                var frontOutline = front.GetOutLineEx();
                height = frontOutline.Height + axoMaxHeight + (S_DimensionGap * 4) + (S_DimensionGap * 3);
            }
            else
            {
                var flatFront = normalViews.FirstOrDefault(v => v.IsFlatPatternView());
                height = (flatFront?.GetOutLineEx().Height ?? maxHeight)
                    + Math.Max(maxHeight, axoMaxHeight) + (S_DimensionGap * 4) + (S_DimensionGap * 3);
            }
            var scalw = SpareWidth / width;
            var scalh = SpareHeight / height;

            // The smaller ratio makes both directions fit. For example, free width 0.4 over a
            // needed 0.8 gives 0.5, free height 0.27 over 0.3 gives 0.9, so 0.5 is used.
            var scal = Math.Min(scalw, scalh);

            if (axonometricViews.Length != 0)
            {

                // Axonometric views get half the main scale. When either value is below one, the
                // ratio becomes 1 : (2 / scal): scal 0.5 gives 1:4 and scal 1.5 gives 1:1.33. Only
                // when scal is at least 2 does it stay scal/2 : 1, so scal 4 gives 2:1.
                var scal2 = scal / 2;
                var scal3 = 1.0;
                if (scal < 1.0 || scal2 < 1.0)
                {
                    scal2 = 1;
                    scal3 = 1 / scal * 2;
                }
                foreach (var view in axonometricViews)
                {
                    // Sheet scale is turned off so these views keep the ratio set on the next line
                    // instead of following the sheet.
                    view.UseSheetScale = 0;
                    view.ScaleRatio = new double[] { Math.Round(scal2, 2), Math.Round(scal3, 2) };
                }
            }

            var normalScale = scal;  // 主视图都用scal 作为缩放
            var normalScale1 = 1.0;
            // Scales below one are expressed as 1 : (1 / scal), so 0.25 returns (1, 4); scales of
            // one or more return (scal, 1).
            if (scal < 1.0)
            {
                normalScale = 1.0;
                normalScale1 = 1.0 / scal;
            }


            return (Math.Round(normalScale, 2), Math.Round(normalScale1, 2));
        }
        /// <summary>
        /// 计算并设置各视图的坐标位置（单位：米）。
        /// 图纸坐标系：原点在图纸左下角。
        /// 布局：展平前视在第一行最左，前视紧挨其右侧；右视与轴侧视图共用最右一列；
        ///       下视在第二行并与前视对齐，轴侧视图与下视同行。
        /// </summary>
        public void CalculatePosition()
        {
            // 找平面图
            var flatFront = normalViews.FirstOrDefault(v => v.IsFlatPatternView());

            // 根据 GetOrientationName() 返回值精确匹配各构建视图
            var front = FindViewByOrientation("*前视");
            var down = FindViewByOrientation("*下视");
            var right = FindViewByOrientation("*右视");
            var axo = FindViewByName("轴侧");

            // Nothing is placed without a front or flat-pattern view, since the other positions
            // are measured from one of them.
            if (front == null && flatFront == null)
            {
                return;
            }

            var flatFrontOutline = flatFront?.GetOutLineEx() ?? default;
            var frtOutline = front?.GetOutLineEx() ?? default;
            var downOutline = down?.GetOutLineEx() ?? default;
            var rightOutline = right?.GetOutLineEx() ?? default;
            var axoOutline = axo?.GetOutLineEx() ?? default;

            // Up to three columns: the flat pattern, the front view, and a column shared by the
            // right and axonometric views that takes the wider of the two.
            var horitotalLength = 0.0;
            var horiViewCount = 0;
            if (flatFront != null)
            {
                horitotalLength += flatFrontOutline.Width;
                horiViewCount++;
            }
            if (front != null)
            {
                horitotalLength += frtOutline.Width;
                horiViewCount++;
            }
            if (right != null || axo != null)
            {
                // 右视与轴侧视图共用右侧一列（宽度取两者中较大者）
                horitotalLength += Math.Max(
                    right != null ? rightOutline.Width : 0,
                    axo != null ? axoOutline.Width : 0);
                horiViewCount++;
            }

            // 垂直分上下两行
            var vecTotalLength = 0.0;
            var vertViewCount = 0;
            // At most two rows: the first is as tall as the taller of the flat pattern and the
            // front view, and is always counted; the second is as tall as the taller of the down
            // and axonometric views.
            var frontRowHeight = Math.Max(
                flatFront != null ? flatFrontOutline.Height : 0,
                front != null ? frtOutline.Height : 0);
            vecTotalLength += frontRowHeight;
            vertViewCount++; // 第一行
            if (down != null || axo != null)
            {
                vecTotalLength += Math.Max(
                    down != null ? downOutline.Height : 0,
                    axo != null ? axoOutline.Height : 0);
                vertViewCount++; // 第二行
            }

            // count+1  均分
            var hGap = Math.Max(horiViewCount + 1, 2);
            // Leftover width is split into count + 1 equal gaps, one before, between and after the
            // columns. For example, free width 0.4 and three columns totalling 0.28 give (0.4 −
            // 0.28) / 4 = 0.03 per gap.
            var horizontalSpare = (SpareWidth - horitotalLength) / hGap;

            var vGap = Math.Max(vertViewCount + 1, 2);
            var verticalSpare = (SpareHeight - vecTotalLength) / vGap;

            // 1、定展平前视的位置
            var flatX = 0.0;
            var flatY = 0.0;
            if (flatFront != null)
            {
                // Positions are view centres. The origin is the bottom-left corner, so the first
                // row is measured down from the top edge: sheet height, less the top margin, one
                // gap and half the view height.
                flatX = margin.Left + horizontalSpare + (flatFrontOutline.Width / 2.0);
                flatY = sheetProperties.Height - margin.Top - verticalSpare - (flatFrontOutline.Height / 2.0);
                flatFront.Position = new[] { flatX, flatY };
            }

            // 2、定前视的位置，位于展平前视右侧
            var frontX = 0.0;
            var frontY = 0.0;
            if (front != null)
            {
                // With a flat pattern present, the front view sits one gap to its right on the
                // same centre line; otherwise it takes the first column.
                frontX = flatFront != null
                    ? flatX + (flatFrontOutline.Width / 2.0) + horizontalSpare + (frtOutline.Width / 2.0)
                    : margin.Left + horizontalSpare + (frtOutline.Width / 2.0);
                frontY = flatFront != null
                    ? flatY
                    : sheetProperties.Height - margin.Top - verticalSpare - (frtOutline.Height / 2.0);
                front.Position = new[] { frontX, frontY };
            }

            // 3. 定右视，位于第一行最右侧
            var rightX = 0.0;
            var rightY = 0.0;
            if (right != null)
            {
                // The right view is centred in the shared column, so its offset uses half the
                // wider of the right and axonometric widths rather than its own width.
                var leftEdge = front != null
                    ? frontX + (frtOutline.Width / 2.0)
                    : (flatFront != null ? flatX + (flatFrontOutline.Width / 2.0) : margin.Left);
                rightX = leftEdge + horizontalSpare
                    + (Math.Max(rightOutline.Width, axo != null ? axoOutline.Width : 0) / 2.0);
                rightY = front != null
                    ? frontY
                    : (flatFront != null ? flatY : sheetProperties.Height - margin.Top - verticalSpare - (rightOutline.Height / 2.0));
                right.Position = new[] { rightX, rightY };
            }

            // 第一行的下边界
            var firstRowBottomY = front != null
                ? frontY - (frtOutline.Height / 2.0)
                : (flatFront != null
                    ? flatY - (flatFrontOutline.Height / 2.0)
                    : sheetProperties.Height - margin.Top - verticalSpare - frontRowHeight);

            // 4. 定下视图，位于第二行并与前视对齐
            if (down != null)
            {
                // Centred in a second row whose height is the taller of the down and axonometric
                // views, so both views share one centre line.
                var downY = firstRowBottomY - verticalSpare
                    - (Math.Max(downOutline.Height, axo != null ? axoOutline.Height : 0) / 2.0);
                var downX = front != null
                    ? frontX
                    : (flatFront != null ? flatX : margin.Left + horizontalSpare + (downOutline.Width / 2.0));
                down.Position = new[] { downX, downY };
            }

            // 5. 定轴侧视图，与下视同行
            if (axo != null)
            {
                // Shares the right view's column when there is one; otherwise it takes the next
                // column after the front or flat-pattern view.
                var axox = right != null
                    ? rightX
                    : (front != null
                        ? frontX + (frtOutline.Width / 2.0) + horizontalSpare + (axoOutline.Width / 2.0)
                        : flatX + (flatFrontOutline.Width / 2.0) + horizontalSpare + (axoOutline.Width / 2.0));

                // Reads back the down view's position just set, so both views in the second row
                // sit at the same height.
                var axoy = down != null
                    ? ((double[])down.Position)[1]
                    : firstRowBottomY - verticalSpare - (Math.Max(axoOutline.Height, 0.0) / 2.0);

                axo.Position = new[] { axox, axoy };
            }

            // 对齐 展平前视 和 前视
            if (flatFront != null && front != null)
            {
                // Runs after both views have their positions, so it acts on the laid-out views.
                flatFront.AlignWithView(2, (View)front);
            }
        }

        /// <summary>
        /// 根据 <see cref="IView.GetOrientationName"/> 和视图在图纸中的相对位置查找视图。
        /// 查找逻辑：
        /// 1. 优先用 GetOrientationName 精确匹配（如 *前视、*上视、*下视、*左视、*右视）；
        /// 2. 降级为相对于前视的位置判断。
        /// </summary>
        private IView? FindViewByOrientation(string orientationName)
        {
            // 优先用 GetOrientationName 精确匹配（如 *前视、*上视、*下视、*左视、*右视）
            var exactMatch = allViews.FirstOrDefault(v =>
                (v.GetOrientationName() ?? string.Empty) == orientationName);
            if (exactMatch != null)
            {
                return exactMatch;
            }

            // 降级：取前视为基准，根据视图中心相对于前视中心的方向判断
            var frontView = allViews.FirstOrDefault(v => (v.GetOrientationName() ?? string.Empty) == "*前视");
            if (frontView == null)
            {
                return null;
            }

            var frontOutline = frontView.GetOutLineEx();
            var frontCenter = frontOutline.Center;

            // The front view, flat patterns and the axonometric views are left out; if several
            // views qualify, the first in view order wins.
            var buildViews = normalViews.Where(v => v != frontView && !v.IsFlatPatternView()).ToArray();
            return orientationName switch
            {
                "*下视" => buildViews.FirstOrDefault(v =>
                {
                    var c = v.GetOutLineEx().Center;
                    return c.Y < frontCenter.Y - 0.001 && Math.Abs(c.X - frontCenter.X) < frontOutline.Width;
                }),
                "*右视" => buildViews.FirstOrDefault(v =>
                {
                    var c = v.GetOutLineEx().Center;
                    return c.X > frontCenter.X + 0.001 && Math.Abs(c.Y - frontCenter.Y) < frontOutline.Height;
                }),
                "*上视" => buildViews.FirstOrDefault(v =>
                {
                    var c = v.GetOutLineEx().Center;
                    return c.Y > frontCenter.Y + 0.001 && Math.Abs(c.X - frontCenter.X) < frontOutline.Width;
                }),
                "*左视" => buildViews.FirstOrDefault(v =>
                {
                    var c = v.GetOutLineEx().Center;
                    return c.X < frontCenter.X - 0.001 && Math.Abs(c.Y - frontCenter.Y) < frontOutline.Height;
                }),
                _ => null,
            };
        }

        /// <summary>
        /// 根据视图名称(GetName2)查找视图，优先精确匹配，降级返回轴侧/轴测视图。
        /// </summary>
        private IView? FindViewByName(string viewName)
        {
            var exactMatch = allViews.FirstOrDefault(v =>
                (v.GetName2() ?? string.Empty) == viewName);
            if (exactMatch != null)
            {
                return exactMatch;
            }

            // 降级： 首张轴侧/轴测视图
            return axonometricViews.FirstOrDefault();
        }
    }
}
