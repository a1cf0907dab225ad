/*
 * Builds a sheet-metal drawing for the part in `_doc` through a fluent chain whose steps each
 * return the builder. `CreateDrawingByTemplate` must run first, because the later steps do nothing
 * while `_drawingDoc` is null. `CreateViews` then places a flat-pattern view, a front view, two
 * unfolded views and an isometric view, and it records any exception in `FlangCreateError` and
 * `ErrorMsg` instead of throwing it. The static helpers fit the views to the sheet scale, add
 * overall outline dimensions in view space, and write those dimensions' selection names into
 * custom properties.
 */
using GalroLio.Sw.Models;
using GalroLio.Sw.Utils;
using Serilog;
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media.Media3D;


namespace GalroLio.Sw.DrawingBuilder
{
  public class SheetMetalDrawingBuilder : DrawingBuilder
  {
    private const int RenderTessellationPreference = 76;

    public string ErrorMsg { get; set; } = string.Empty;

    public SheetMetalDrawingBuilder(ISldWorks swApp, IModelDoc2 doc) : base(swApp, doc)
    {
    }

    public SheetMetalDrawingBuilder CreateDrawingByTemplate(string templatePathName, string savePathName = null)
    {
      // Zooming to fit right after creation keeps the new drawing fully visible before any views
      // are added.
      _drawingDoc = CreateDrawing(_swApp, templatePathName, savePathName);
      _drawingDoc.ViewZoomtofit2();
      return this;
    }
    /// <summary>
    /// Skips silently when no drawing exists yet, so it must follow `CreateDrawingByTemplate` in
    /// the chain.
    /// </summary>
    internal SheetMetalDrawingBuilder InjectCustomProperties(Dictionary<string , string> injectCusProperties, int count)
    {
      if (_drawingDoc == null)
      {
        return this;
      }

      AddCustomPropertiesWithCount(_drawingDoc, injectCusProperties, count);
      return this;
    }

    public bool FlangCreateError { get; private set; } = false;
    public SheetMetalDrawingBuilder CreateViews()
    {
      try
      {

        if (_drawingDoc == null)
        {
          return this;
        }
        // The preference constant is set to 2 on the application before any view is built, so it
        // affects every view created below.
        _swApp.SetUserPreferenceIntegerValue(RenderTessellationPreference, 2);//解决Gif打开渲染出错的问题

        CreateFlangViews((IDrawingDoc)_drawingDoc, _doc.GetPathName());
        // The list of views returned by `CreateFlangViews` is not used here; the drawing is
        // updated as a whole afterwards.
        DrawingUpdater.UpdateDrawing(_swApp, null, _drawingDoc, true, false, null, 1, null, _logger);
      }
      catch (Exception ex)
      {
        FlangCreateError = true;
        ErrorMsg = ex.Message;
      }
      return this;
    }

    /// <summary>
    /// 如果定义了展开特征名称，则抑制该特征
    /// </summary>
    /// <param name="doc"></param>
    /// <param name="createViewAction"></param>
    public static void BossFeatureOfCreateFlatPatternView(IModelDoc2 doc, Action createViewAction)
    {
      IFeature[] bossFeas = null;


      // The property value is a '|'-separated list of feature names, so "A|B" suppresses the
      // features named A and B.
      string[] names = doc.Extension.CustomPropertyManager[""].Get("凸台")?.Split('|');
      if (names != null && names.Length > 0)
      {
        bossFeas = BendUtils.GetAllFeat(doc).Where(f => names.Contains(f.Name)).ToArray();
        if (bossFeas != null && bossFeas.Length > 0)
        {
          foreach (IFeature feature in bossFeas)
          {
            // Suppression applies only to the active configuration, which matches the scope used
            // when the features are restored below.
            feature.SetSuppression2((int)swFeatureSuppressionAction_e.swSuppressFeature,
                          (int)swInConfigurationOpts_e.swThisConfiguration,
                          null);
          }
        }
      }
      try
      {
        createViewAction?.Invoke();
      }
      finally
      {
        if (bossFeas != null && bossFeas.Length > 0)
        {
          foreach (IFeature feature in bossFeas)
          {
            feature.SetSuppression2((int)swFeatureSuppressionAction_e.swUnSuppressFeature,
                          (int)swInConfigurationOpts_e.swThisConfiguration,
                          null);
          }
        }
      }
    }
    protected static List<IView> CreateFlangViews(IDrawingDoc doc, string relativePartModelName)
    {
      var sheet = (ISheet)doc.GetCurrentSheet();
      if (sheet == null)
      {
        throw new NullReferenceException("缺少创建视图的图纸");
      }

      // Views can only be inserted while the sheet, rather than a view, is in edit mode.
      if (!doc.GetEditSheet())
      {
        doc.EditSheet();
      }

      //添加平板视图
      if (doc.CreateDrawViewFromModelView3(relativePartModelName, "平板型式", 0, 0, 0) == null)
      {
        throw new NotSupportedException("无法创建展开视图。");
      }

      double x = 0.1;
      double y = 0.25;
      //添加前视图和两个展开视图
      var frontView = doc.CreateDrawViewFromModelView3(relativePartModelName, "*前视", x, y, 0) ?? throw new InvalidOperationException("前视图创建失败。");
      var frontViewName = frontView.GetName2();

      doc.ActivateView(frontViewName);

      var modelDoc = (IModelDoc2)doc;

      // `CreateUnfoldedViewAt3` unfolds from the currently selected view, so the front view is
      // reselected with append=false before each call.
      modelDoc.Extension.SelectByID2(frontViewName, "DRAWINGVIEW", 0, 0, 0, false, 0, null, 0);
      // The first unfolded view is mirrored below the front view at (0.1, -0.25).
      doc.CreateUnfoldedViewAt3(x, -y, 0, false);

      modelDoc.Extension.SelectByID2(frontViewName, "DRAWINGVIEW", 0, 0, 0, false, 0, null, 0);
      // The second unfolded view goes to the right of the front view at (0.25, 0.25).
      doc.CreateUnfoldedViewAt3(x + 0.15, y, 0, false);

      // 创建轴视图
      var isoView = doc.CreateDrawViewFromModelView3(relativePartModelName, "*等轴测", 0, 0, 0) ?? throw new InvalidOperationException("等轴测视图创建失败。");
      isoView.SetName2("轴侧");

      // 获取视图
      var drawViews = sheet.GetViews() as object[];
      var list = drawViews?.OfType<IView>().ToList();

      if (list == null)
      {
        throw new ArgumentNullException("视图创建失败。");
      }

      modelDoc.EditRebuild3();

      return list;
    }

    public static void SetViewScaleAndPosition(Sheet sheet, Margin margin, IView[] views, bool isCreate = true)
    {
      // An empty array leaves both the scale and the positions unchanged.
      if (views.Length == 0)
      {
        return;
      }

      SheetProperties prop = sheet.GetPropertiesEx();

      SheetMetalDrawingCalculator calculator = new SheetMetalDrawingCalculator(prop, margin, views);

      var scales = calculator.CalculateScale();
      double sourceNum = scales.Item1;
      double targetNum = scales.Item2;
      // If `SetScale` is rejected, the code falls back to rewriting all sheet properties with the
      // same values and only the new scale ratio.
      if (!sheet.SetScale(sourceNum, targetNum, false, false))
        sheet.SetProperties(prop.PaperSize, prop.TemplateIn, sourceNum, targetNum, prop.FirstAngle, prop.Width, prop.Height);
      // Passing `isCreate` as false applies the scale only and leaves the views where they are.
      if (!isCreate)
      {
        return;
      }
      calculator.CalculatePosition();
    }
    /// <summary>
    /// 添加标注2020-11-08
    /// </summary>
    /// <param name="doc"></param>
    /// <param name="view"></param>
    /// <returns></returns>
    internal static void AddBoxAnnotation(IModelDoc2 doc, IView view, bool hasVec)
    {
      var points = new List<Tuple<object, Point3D>>();
      var modelViewTransform = view.ModelToViewTransform;
      var components = view.GetVisibleComponents() as object[];
      // Null and suppressed components are dropped; with no component list, the method adds
      // nothing.
      List<Component2> comps = components?.Cast<Component2>()?.Where(c => c != null)?.Where(p => !p.IsSuppressed())?.ToList();
      if (comps == null)
        return;
      foreach (var comp in comps)
      {
        var edges = view.GetVisibleEntities2(comp, (int)swViewEntityType_e.swViewEntityType_Edge) as object[];
        var verts = edges?.Cast<IEdge>()?.SelectMany(p => (p.GetVertices() as object[] ?? new object[0]).Cast<IVertex>());
        if (verts != null && verts.Any())
        {
          var owner = (verts.First() as IEntity).GetComponent() as IComponent2;
          // Vertex coordinates are in component space, so they are mapped through the component
          // transform and then model-to-view; top-level geometry with no owner uses model-to-view
          // alone.
          var trans = owner != null ? owner.Transform2.Multiply(modelViewTransform) as MathTransform : modelViewTransform;
          points.AddRange(verts.Select(
                  p => Tuple.Create<object, Point3D>(p, ConvertVertexToPoint(trans, ConvertVertexToPoint(p)))));
        }
      }
      // A dimension needs two distinct vertices, so fewer than two points means nothing is added.
      if (points.Count < 2)
      {
        return;
      }

      // Ordering by X makes the first and last entries the leftmost and rightmost vertices, which
      // gives the overall width; the Y ordering gives the overall height.
      var horDimen = AddOutLineDimension(doc, view, points.OrderBy(p => p.Item2.X), true);
      IDisplayDimension vecDimen = null;
      if (hasVec)
      {
        vecDimen = AddOutLineDimension(doc, view, points.OrderBy(p => p.Item2.Y), false);
      }
      var cusMgr = doc.Extension.CustomPropertyManager[""];
      AddDimensionToCustomProperty(nameof(BendingAnnotation.Length), horDimen, cusMgr);
      // When `hasVec` is false, `vecDimen` stays null and this property is left untouched.
      AddDimensionToCustomProperty(nameof(BendingAnnotation.BendingVecLength), vecDimen, cusMgr);
    }
    /// <summary>
    /// 添加水平或垂直尺寸标注，并返回距离最远的一对点对应的尺寸标注
    /// </summary>
    /// <param name="draDoc"></param>
    /// <param name="view"></param>
    /// <param name="vertices"></param>
    /// <param name="horOrVec"></param>
    /// <returns></returns>
    private static IDisplayDimension AddOutLineDimension(IModelDoc2 draDoc, IView view, IEnumerable<Tuple<object, Point3D>> vertices, bool horOrVec)
    {
      // The second call appends to the selection, so both extreme vertices are selected together
      // when the dimension is added.
      view.SelectEntity(vertices.First().Item1, false);
      view.SelectEntity(vertices.Last().Item1, true);
      var point = vertices.First().Item2;
      var dimen = horOrVec ? draDoc.AddHorizontalDimension2(point.X, point.Y, 0) : draDoc.AddVerticalDimension2(point.X, point.Y, 0);
      if (dimen!=null)
      {
        // Auto-arranging with a 0.001 gap runs only after a dimension was actually created.
        draDoc.Extension.AlignDimensions((int)swAlignDimensionType_e.swAlignDimensionType_AutoArrange, 0.001);
      }
      return dimen as IDisplayDimension;
    }
    internal static Point3D ConvertVertexToPoint(IVertex vertex)
    {
      // `GetPoint` returns the vertex's x, y and z as the first three array entries.
      var positionGeometry = (double[])vertex.GetPoint();
      return new Point3D(positionGeometry[0], positionGeometry[1], positionGeometry[2]);
    }

    internal static Point3D ConvertVertexToPoint(IMathTransform transform, Point3D point)
    {
      // Wrapping the point as a math point lets `MultiplyTransform` apply rotation, translation
      // and scale in one step.
      return ConvertMathPointToPoint((IMathPoint)ConvertPointToMathPoint(MathUtilityExtension.MathUtility, point).MultiplyTransform(transform));
    }

    internal static Point3D ConvertMathPointToPoint(IMathPoint point)
    {
      var arrayData = (double[])point.ArrayData;
      return new Point3D(arrayData[0], arrayData[1], arrayData[2]);
    }

    internal static MathPoint ConvertPointToMathPoint(IMathUtility mathUtility, Point3D point)
    {
      return (MathPoint)mathUtility.CreatePoint(new[] { point.X, point.Y, point.Z });
    }

    internal static void AddDimensionToCustomProperty(string name, IDisplayDimension dim, CustomPropertyManager cusMgr)
    {
      if (dim != null)
      {
        // The name is stored as quoted text, and delete-and-add replaces any existing property
        // with the same name.
        cusMgr.Add3(name, (int)swCustomInfoType_e.swCustomInfoText, $"\"{dim.GetNameForSelection()}\"", (int)swCustomPropertyAddOption_e.swCustomPropertyDeleteAndAdd);
      }
    }
  }
}
