/*
 * Updates a SolidWorks drawing in place: it opens the drawing or takes the given document,
 * rebuilds it, and swaps each sheet's format for a sheet template chosen from the settings by the
 * kind of model the views reference. Per sheet, it restores the sheet properties, lays the views
 * out again, and applies the flat-pattern sketch settings to the views. It then sets the view
 * configurations and writes unfold sizes into the referenced model. Bend marks are drawn as a
 * sketch inside the referenced part, then shown in the drawing view. Settings come from
 * GalroLioIoc, and most steps work through the document's shared selection, so each helper clears
 * it before selecting.
 */
using GalroLio.Controls;
using GalroLio.Controls.ViewModels;
using GalroLio.Sw.DrawingBuilder;
using Serilog;
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using Xarial.XCad.SolidWorks.Documents;

namespace GalroLio.Sw.Utils
{
    /// <summary>
    /// Static helpers; several are extension methods on IModelDoc2 or IDisplayDimension, so callers
    /// may write doc.UpdateFlangeView(app, hasNote) or dim.Select(doc, true, 0).
    /// </summary>
    internal static class DrawingUpdater
    {
        /// <summary>
        /// Passed to Extension.Rebuild at the start of UpdateDrawing; a failed rebuild is only
        /// logged and the update carries on.
        /// </summary>
        private const int DrawingRebuildOption = 8;
        /// <summary>
        /// Line style argument given to AddLayer when CheckOrCreateLayer has to create a layer.
        /// </summary>
        private const int LayerLineStyle = 7;
        /// <summary>
        /// AddLayer's return value must equal this for a newly added layer to count as available.
        /// </summary>
        private const int LayerAddedResult = 1;

        /// <summary>
        /// 更新工程图
        /// </summary>
        /// <param name="filePathName">工程图路径</param>
        /// <param name="doc">工程图文档，和传入路径参一个为空</param>
        /// <param name="isCreate">是否创建新的</param>
        /// <param name="close">是否关闭文档</param>
        /// <param name="customProperties">自定义属性</param>
        /// <param name="count">数量</param>
        /// <param name="exportAction">导出的委托</param>
        /// <param name="logger">日志记录</param>
        /// <exception cref="FileNotFoundException"></exception>
        public static void UpdateDrawing(ISldWorks app, string filePathName = null, IModelDoc2 doc = null, bool isCreate = false, bool close = false, Dictionary<string, string> customProperties = null, int count = 1, Action<IModelDoc2> exportAction = null, ILogger logger = null)
        {
            // File.Exists is false for a null or empty path, so a call that passes only doc skips
            // this branch and uses that doc; an existing path replaces any doc passed in.
            if (File.Exists(filePathName))
            {
                doc = app.OpenDocEx(filePathName);
                logger?.Information("Open doc: " + filePathName);
            }

            // Anything that is not a drawing, including null, returns here without rebuilding or
            // saving.
            if (doc is not IDrawingDoc drawingDoc) return;
            doc.SetFeatureManagerWidth(200);

            // A failed rebuild is logged at Information level and the update continues.
            if (!doc.Extension.Rebuild(DrawingRebuildOption))
                logger?.Information("重建失败，可能是没有需要内容");
            // May throw before anything is saved: a NullReferenceException when no view on the
            // first sheet references a model, a FileNotFoundException when the configured template
            // file is missing, or the exception raised while building the sheet template. The
            // returned list has one entry per sheet, in GetSheetNames order, which the loop below
            // indexes by i.
            var previousProperties = ReplaceDrawingTemplate(doc, app);

            var sheetNames = ((object[])drawingDoc.GetSheetNames())
                .Cast<string>()
                .ToArray();

            if (sheetNames is null || !(sheetNames.Length > 0)) return;

            var errors = new List<string>();
            // Each sheet is laid out again with its captured properties. Flange settings are
            // applied to every view, and UpdateFlangeView returns at once for views that are not
            // flat patterns. Then the view configurations are reset and the unfold size is
            // refreshed from the first view's model.
            for (var i = 0; i < sheetNames.Length; i++)
            {
                var sheet = drawingDoc.Sheet[sheetNames[i]];
                var swViews = (sheet.GetViews() as object[])?.Cast<IView>().ToArray();
                if (swViews is null) continue;
                // previousProperties[i] pairs sheet i with the properties read back after the
                // template swap, which relies on both lists coming from GetSheetNames in the same
                // order.
                ReArrangeViewPosition(sheet, swViews, previousProperties[i], isCreate);

                foreach (var view in swViews)
                    UpdateFlangeView(app, doc, view, true, errors);
                ResetViewConfig(doc, swViews);

                var firstView = swViews.FirstOrDefault();
                // RefreshUnfoldSize returns for a null model; otherwise it saves that model, even
                // when no cut-list values could be read.
                RefreshUnfoldSize(firstView?.ReferencedDocument);
            }

            // Bend-mark failures are logged as warnings only after every sheet has been processed.
            errors.ForEach(e => logger?.Warning(e));
            // Skipped when customProperties is null or empty; count is passed through unchanged.
            AddCustomProperties(doc, customProperties, count);
            // Rebuilds after the property and note changes so the saved file contains them.
            doc.EditRebuild3();

            var lErrors = 0;
            var lWarnings = 0;
            // The error and warning codes written into lErrors and lWarnings are not examined.
            doc.Save3((int)swSaveAsOptions_e.swSaveAsOptions_UpdateInactiveViews, ref lErrors, ref lWarnings);
            // Runs the command that closes every document except the active one.
            app.RunCommand((int)swCommands_e.swCommands_CloseAllExceptActive, "");

            // The export delegate sees the saved drawing while it is still open.
            exportAction?.Invoke(doc);

            // The drawing is closed by its full path and only when close is true.
            if (close) app.CloseDoc(doc.GetPathName());
        }

        /// <summary>
        /// For each view, selects all of its display dimensions and deletes them, then adds a box
        /// annotation through SheetMetalDrawingBuilder. Views whose orientation name contains 轴测
        /// lose their dimensions but get no box.
        /// </summary>
        private static void AddBoxAnnotation(IModelDoc2 doc, IView[] views)
        {
            for (var i = 0; i < views.Length; i++)
            {
                var view = views[i];
                if (view.GetAnnotations() is object[] annotations)
                {
                    var dimensions = annotations.OfType<Annotation>()
                        .Where(ann => ann.GetType() == (int)swAnnotationType_e.swDisplayDimension)
                        .Select(ann => ann.IGetSpecificAnnotation() as IDisplayDimension);

                    // Clearing first keeps earlier selections out of the EditDelete below.
                    doc.ClearSelection();
                    foreach (var dim in dimensions)
                    {
                        // Append mode builds one selection of all the view's dimensions, so a
                        // single EditDelete removes them together.
                        if (dim is not null) dim.Select(doc, true, 0);
                    }
                    doc.EditDelete();
                }

                //添加手工盒，轴测图除外
                if (view.GetOrientationName().Contains("轴测"))
                    continue;
                SheetMetalDrawingBuilder.AddBoxAnnotation(doc, view, true);
            }
        }

        /// <summary>
        /// Deletes the dimensions in one view whose annotations report IsDangling; a view with no
        /// dimension list returns without touching the selection.
        /// </summary>
        private static void ClearHangOnDimensions(IModelDoc2 doc, IView view)
        {
            var dims = GetViewDimensions(view);
            if (dims == null) return;
            // A dimension whose annotation is not an Annotation counts as not dangling and is
            // kept.
            var ds = dims.Where(d => (d.GetAnnotation() as Annotation)?.IsDangling() ?? false).ToList();
            doc.ClearSelection();
            foreach (var d in ds)
                d.Select(doc, true, 0);
            doc.DeleteSelection(false);
        }

        /// <summary>
        /// Restores the sheet's paper size, template, projection angle and size, then picks the
        /// layout builder: the sheet-metal one when any view is a flat pattern, the normal one
        /// otherwise.
        /// </summary>
        private static void ReArrangeViewPosition(Sheet sheet, IView[] views, SheetProperties previousProperties, bool isCreate)
        {
            // The scale arguments are fixed at 1 and 1, so the sheet scale becomes 1:1 whatever
            // Scale1 and Scale2 held before.
            sheet.SetProperties(previousProperties.PaperSize, previousProperties.TemplateIn, 1, 1,
                previousProperties.FirstAngle, previousProperties.Width, previousProperties.Height);

            if (views.Any(v => v.IsFlatPatternView()))
            {
                SheetMetalDrawingBuilder.SetViewScaleAndPosition(sheet, Margin.Default, views, isCreate);
                return;
            }
            NormalDrawingBuilder.SetViewScaleAndPosition(sheet, Margin.Default, views, isCreate);
        }

        /// <summary>
        /// Writes the properties together with the count only when there is at least one entry.
        /// </summary>
        private static void AddCustomProperties(IModelDoc2 doc, Dictionary<string, string> customProperties, int count)
        {
            if (customProperties != null && customProperties.Count > 0)
                DrawingBuilder.DrawingBuilder.AddCustomPropertiesWithCount(doc, customProperties, count);
        }

        /// <summary>
        /// Works only on sheets with exactly five views and treats the last one as the axonometric
        /// view, per the existing comment. For each of the first four views, it deletes all display
        /// dimensions and adds a box annotation.
        /// </summary>
        private static void AddBoxAnnotation(this IModelDoc2 doc)
        {
            var drawingDoc = (IDrawingDoc)doc;

            var sheetNames = (drawingDoc.GetSheetNames() as object[]).Cast<string>().ToArray();
            foreach (var name in sheetNames)
            {
                var sheet = drawingDoc.Sheet[name];
                var swViews = ((object[])sheet.GetViews())?.Cast<IView>().ToArray();
                // Sheets with any other view count, or with no views, are left untouched.
                if (swViews is null || swViews.Length != 5) continue;

                //最后一个视图是轴测图
                for (var i = 0; i < swViews.Length - 1; i++)
                {
                    var view = swViews[i];
                    if (view.GetAnnotations() is object[] annotations)
                    {
                        var dimensions = annotations.OfType<Annotation>()
                            .Where(ann => ann.GetType() == (int)swAnnotationType_e.swDisplayDimension)
                            .Select(ann => ann.IGetSpecificAnnotation() as IDisplayDimension);

                        doc.ClearSelection();
                        foreach (var dim in dimensions)
                        {
                            if (dim is not null) dim.Select(doc, true, 0);
                        }
                        doc.EditDelete();
                    }
                    SheetMetalDrawingBuilder.AddBoxAnnotation(doc, view, true);
                }
            }
        }

        /// <summary>
        /// Applies the flange settings to every flat-pattern view on every sheet and resets the
        /// view configurations per sheet. Unlike UpdateDrawing, which logs bend-mark errors, this
        /// shows them in a message box.
        /// </summary>
        public static void UpdateFlangeView(this IModelDoc2 doc, ISldWorks app, bool hasNote)
        {
            var drawingDoc = (IDrawingDoc)doc;

            var error = new List<string>();
            var sheetNames = (drawingDoc.GetSheetNames() as object[])?.Cast<string>().ToArray();
            foreach (var name in sheetNames)
            {
                var sheet = drawingDoc.Sheet[name];
                var swViews = (sheet.GetViews() as object[])?.Cast<IView>().ToArray();
                if (swViews is null) continue;
                foreach (var swView in swViews)
                {
                    if (swView.IsFlatPatternView())
                        UpdateFlangeView(app, doc, swView, hasNote, error);
                }
                ResetViewConfig(doc, swViews);
            }
            if (error.Any())
            {
                // Messages are joined with "\n\r" and shown only when at least one bend-mark
                // attempt failed.
                MessageBox.Show(string.Join("\n\r", error));
            }
        }

        /// <summary>
        /// 更新视图配置
        /// </summary>
        public static void ResetViewConfig(IModelDoc2 doc, IView[] views)
        {
            // A sheet without a flat-pattern view is left alone, and no rebuild is forced.
            if (!views.Any(v => v.IsFlatPatternView()))
                return;

            // Only the first view of each kind is changed: the first flat pattern, the first with
            // orientation "*前视" and the first with "*等轴测".
            var flatTopView = views.FirstOrDefault(v => v.IsFlatPatternView());
            var sideView = views.FirstOrDefault(v => v.GetOrientationName() == "*前视");
            var isometricView = views.FirstOrDefault(v => v.GetOrientationName() == "*等轴测");

            if (flatTopView != null && flatTopView.ReferencedDocument is { } topDoc)
            {
                var refDoc = (IModelDoc2)topDoc;
                // The flat-pattern view gets the first configuration whose name contains
                // SM-FLAT-PATTERN; when none does, null is assigned.
                flatTopView.ReferencedConfiguration = ((string[])refDoc.GetConfigurationNames())
                    .FirstOrDefault(c => c.Contains("SM-FLAT-PATTERN"));
            }

            if (sideView != null && sideView.ReferencedDocument is { } sideDoc)
            {
                var refDoc = (IModelDoc2)sideDoc;
                // The side view and the isometric view both get the first configuration name, and
                // their sketches starting with 折弯-线 are hidden along with the bend notes.
                sideView.ReferencedConfiguration = ((string[])refDoc.GetConfigurationNames())
                    .FirstOrDefault();
                ChangeViewSketchVisibility(doc, sideView, "折弯-线", false);
                sideView.ShowSheetMetalBendNotes = false;
            }

            if (isometricView != null && isometricView.ReferencedDocument is { } isoDoc)
            {
                var refDoc = (IModelDoc2)isoDoc;
                isometricView.ReferencedConfiguration = ((string[])refDoc.GetConfigurationNames())
                    .FirstOrDefault();
                ChangeViewSketchVisibility(doc, isometricView, "折弯-线", false);
                isometricView.ShowSheetMetalBendNotes = false;
            }
            // Rebuilds once after all three views have been reconfigured.
            doc.ForceRebuild3(false);
        }

        public static void UpdateFlangeView(ISldWorks app, IModelDoc2 doc, IView view, bool hasNote, List<string> errors = null)
        {
            // Non-flat-pattern views return before the settings are read, so the loop in
            // UpdateDrawing can pass every view.
            if (!view.IsFlatPatternView())
                return;
            var settings = GalroLioIoc.Default.GetService<SettingsViewModel>();
            // Without a registered SettingsViewModel, the view is left unchanged.
            if (settings == null) return;

            // Maps sketch-name prefixes to visibility. For example, with the hole option set to
            // anything but Hide and the bend-line option set to BendMarkLine, 工艺孔 sketches are
            // shown, 折弯-线 sketches and bend notes are hidden, and CreateBendMarkLine then draws
            // the marks.
            var sketches = new Dictionary<string, bool>
            {
                ["轮廓线"] = settings.FlangeDrawingOutLineOptions == FlangeDrawingOutLineOptions.OutLine,
                ["工艺孔"] = settings.FlangeDrawingHoleOptions != FlangeDrawingHoleOptions.Hide,
                ["折弯-线"] = settings.FlangeDrawingBendLineOptions == FlangeDrawingBendLineOptions.BendLine
            };
            // Sketch 可见性
            view.ShowSheetMetalBendNotes = settings.FlangeDrawingBendLineOptions == FlangeDrawingBendLineOptions.BendLine;
            // This also hides every sketch in the model that matches no key, and unsuppresses the
            // shown ones in the last configuration.
            ChangeViewSketchVisibility(doc, view, sketches);

            // 折弯标记线
            CreateBendMarkLine(app, doc, view, settings.FlangeDrawingBendLineOptions == FlangeDrawingBendLineOptions.BendMarkLine, hasNote, errors);
        }

        /// <summary>
        /// Updates each cut-list folder and copies its bounding-box length, width and sheet
        /// thickness into four custom properties formatted with "0.#". For example, 120.26, 40 and
        /// 1.5 give 厚 "1.5", 展长 "120.3", 展宽 "40" and 展开尺寸 "120.3×40×1.5".
        /// </summary>
        public static void RefreshUnfoldSize(IModelDoc2 doc)
        {
            if (doc == null) return;
            var folds = doc.GetAllFeat()
                .Where(f => f.GetTypeName2() == "CutListFolder");
            if (folds is null) return;
            foreach (var fold in folds)
            {
                if (fold.GetSpecificFeature2() is IBodyFolder bodyFolder)
                {
                    bodyFolder.UpdateCutList();
                    var propMgr = fold.CustomPropertyManager;
                    var xTx = propMgr.GetValue("边界框长度");
                    // A folder whose length text does not parse is skipped entirely.
                    if (double.TryParse(xTx, out var length))
                    {
                        var yTx = propMgr.GetValue("边界框宽度");
                        var zTx = propMgr.GetValue("钣金厚度");
                        // If width or thickness fails to parse it stays 0 and is written as "0".
                        double.TryParse(yTx, out var width);
                        double.TryParse(zTx, out var thickness);
                        DrawingBuilder.DrawingBuilder.AddCustomProperties(doc, new Dictionary<string, string>()
                        {
                            ["厚"] = thickness.ToString("0.#"),
                            ["展长"] = length.ToString("0.#"),
                            ["展宽"] = width.ToString("0.#"),
                            ["展开尺寸"] = string.Format("{0:0.#}×{1:0.#}×{2:0.#}", length, width, thickness),
                        });
                        // Only the first folder with a parseable length is used.
                        break;
                    }
                }
            }
            // The model is saved whether or not any properties were written.
            doc.Save();
        }

        /// <summary>
        /// Activates the named document; the error code from ActivateDoc2 is discarded.
        /// </summary>
        public static void Activate(ISldWorks app, string fileName)
        {
            var lErrors = 0;
            app.ActivateDoc2(fileName, true, ref lErrors);
        }

        /// <summary>
        /// 隐藏视图的绘制的草图
        /// </summary>
        public static void HideViewSketch(this IModelDoc2 doc)
        {
            var drawingDoc = (IDrawingDoc)doc;

            var sheetNames = (drawingDoc.GetSheetNames() as object[]).Cast<string>();
            foreach (var name in sheetNames)
            {
                var sheet = drawingDoc.Sheet[name];
                var swViews = (sheet.GetViews() as object[])?.Cast<IView>();
                if (swViews is null) continue;
                foreach (var view in swViews)
                {
                    if (view.ReferencedDocument is { } refDoc)
                    {
                        var featureNames = refDoc.GetAllFeat()
                            .Where(f => f.GetTypeName2() == "ProfileFeature")
                            .Select(f => f.Name);
                        foreach (var fName in featureNames)
                        {
                            // For example, sketch "S1" in root component "P-1" and view "V1" gives
                            // "S1@P-1@V1". Append is false, so each BlankSketch acts on that
                            // single sketch.
                            var sketchName = $"{fName}@{view.RootDrawingComponent.Name}@{view.Name}";
                            if (doc.Extension.SelectByID2(sketchName, "SKETCH", 0, 0, 0, false, 0, null, 0))
                                doc.BlankSketch();
                        }
                    }
                }
            }
        }

        #region Private Methods

        /// <summary>
        /// 视图中的草图是否显示
        /// </summary>
        /// <param name="doc"></param>
        /// <param name="view"></param>
        /// <param name="sketches"></param>
        private static void ChangeViewSketchVisibility(IModelDoc2 doc, IView view, Dictionary<string, bool> sketches)
        {
            // Views without a referenced model are skipped.
            if (view.ReferencedDocument is not ModelDoc2 refDoc) return;
            var sketchFeatures = refDoc.GetAllFeat()
                .Where(f => f.GetTypeName2() == "ProfileFeature")
                .ToArray();
            var sketchKeys = sketches.Keys;


            // The last configuration name is the one whose suppression state is checked and
            // cleared for sketches that are to be shown.
            var config = ((string[])refDoc.GetConfigurationNames())
                    .LastOrDefault();
            var layerMgr = doc.IGetLayerManager();
            doc.ClearSelection();
            foreach (var sketchFeature in sketchFeatures)
            {
                string sketchName = sketchFeature.Name;
                //因为和折弯-线草图名字不同冲突，所以用StartsWith,但是会把轮廓线，轮廓线-孔一起显示
                if (sketchKeys.Any(fs => (sketchName.StartsWith(fs) && sketches[fs])))
                {
                    CheckSuppressed(sketchFeature, config);

                    // Only the exact names 折弯标记, 轮廓线 and 工艺孔 get a layer; for any other sketch
                    // name, the current layer stays unchanged.
                    if (CheckOrCreateLayer(sketchName, layerMgr))
                        layerMgr.SetCurrentLayer(sketchName);

                    // The selection name has the form sketch@root component@view and is added to
                    // the selection rather than replacing it.
                    if (doc.Extension.SelectByID2(sketchName + "@" + view.RootDrawingComponent.Name + "@" + view.Name, "SKETCH", 0, 0, 0, true, 0, null, 0))
                        doc.UnblankSketch();
                }
                else
                {
                    if (doc.Extension.SelectByID2(sketchName + "@" + view.RootDrawingComponent.Name + "@" + view.Name, "SKETCH", 0, 0, 0, true, 0, null, 0))
                        doc.BlankSketch();
                }
            }
        }

        /// <summary>
        /// Unsuppresses the feature in the given configuration when IsSuppressed2 reports it
        /// suppressed there; a null result is treated as not suppressed.
        /// </summary>
        private static void CheckSuppressed(IFeature sketchFeature, string config)
        {
            if (((bool[])sketchFeature.IsSuppressed2((int)swInConfigurationOpts_e.swSpecifyConfiguration, new string[] { config }))
                                ?.FirstOrDefault() == true)
            {
                sketchFeature.SetSuppression2((int)swFeatureSuppressionAction_e.swUnSuppressFeature,
                    (int)swInConfigurationOpts_e.swSpecifyConfiguration, new string[] { config });
            }
        }

        /// <summary>
        /// Blanks or unblanks every sketch whose name starts with sketchName. Matching sketches are
        /// unsuppressed in the last configuration first. When the layer for the prefix exists or
        /// can be created, each selected sketch's full name is made the current layer.
        /// </summary>
        private static void ChangeViewSketchVisibility(IModelDoc2 doc, IView view, string sketchName, bool visible)
        {
            if (view.ReferencedDocument is not ModelDoc2 refDoc) return;
            var ilayerManager = (ILayerMgr)doc.GetLayerManager();
            // The layer check uses the prefix passed in, so only prefixes equal to one of the
            // three layer names can set a layer.
            var hasLayer = CheckOrCreateLayer(sketchName, ilayerManager);
            var sketchNames = refDoc.GetAllFeat()
                .Where(f =>
                {
                    if (f.GetTypeName2() == "ProfileFeature" && f.Name.StartsWith(sketchName))
                    {
                        //处理一个建模本身有特征被抑制，反而被显示的问题
                        var config = ((string[])refDoc.GetConfigurationNames())
                            .LastOrDefault();
                        var isSuppressed = ((bool[])f.IsSuppressed2((int)swInConfigurationOpts_e.swSpecifyConfiguration, new string[] { config }))
                                ?.FirstOrDefault();

                        // The unsuppression happens inside the Where filter, and ToArray below
                        // runs it for every match before any sketch is selected.
                        if (isSuppressed == true)
                        {
                            f.SetSuppression2((int)swFeatureSuppressionAction_e.swUnSuppressFeature,
                                (int)swInConfigurationOpts_e.swSpecifyConfiguration, new string[] { config });
                        }
                        return true;
                    }
                    return false;
                })
                .Select(f => f.Name)
                .ToArray();
            foreach (var name in sketchNames)
            {
                // sketchName now holds the full feature name, which is what SetCurrentLayer
                // receives.
                sketchName = name;
                var sketchSelectName = sketchName + "@" + view.RootDrawingComponent.Name + "@" + view.Name;
                // Append is false, so each blank or unblank applies to this one sketch.
                if (doc.Extension.SelectByID2(sketchSelectName, "SKETCH", 0, 0, 0, false, 0, null, 0))
                {
                    if (visible) { doc.UnblankSketch(); }
                    else { doc.BlankSketch(); }

                    if (hasLayer)
                        ilayerManager.SetCurrentLayer(sketchName);
                }
            }
        }

        //如果配置为显示则生成图层
        private static bool CheckOrCreateLayer(string sketchName, ILayerMgr layerMgr)
        {
            // Returns true for an existing layer; otherwise it adds the layer with the same name
            // and description and reports whether AddLayer returned LayerAddedResult.
            bool CreateIfNotExist(string name, ILayerMgr mgr, int color)
            {
                switch (mgr.GetLayer(name))
                {
                    case ILayer layer: return true;
                    default:
                        return mgr.AddLayer(name, name, color, LayerLineStyle,
                                 (int)swLineWeights_e.swLW_NORMAL) == LayerAddedResult;
                }
            }

            // Any name other than the three listed returns false without looking at or creating a
            // layer.
            return sketchName switch
            {
                "折弯标记" => CreateIfNotExist(sketchName, layerMgr, 16711935),
                "轮廓线" => CreateIfNotExist(sketchName, layerMgr, 55255),
                "工艺孔" => CreateIfNotExist(sketchName, layerMgr, 2365721),
                _ => false,
            };
        }

        /// <summary>
        /// 创建折弯标记线
        /// </summary>
        public static void CreateBendMarkLine(ISldWorks app, IModelDoc2 doc, IView view, bool visible, bool hasNote, List<string> errors)
        {
            // The sequence is as follows. Clear the old marks and the generated bend notes. Draw
            // short stubs at both ends of each bend line, in a new sketch in the referenced part.
            // Close that part, then show the sketch in the drawing view. Optionally copy the bend
            // notes as standalone notes. Finally hide the bend-line sketches and the generated
            // notes again.
            const string sketchName = "折弯标记";

            ((IDrawingDoc)doc).ActivateView(view.Name);
            // Old marks are removed before the visible check, so turning the option off clears
            // marks drawn earlier.
            ClearSketch(doc, view, sketchName);
            if (!visible) return;
            ChangeViewSketchVisibility(doc, view, "折弯-线", true);
            // Bend-line sketches and bend notes are turned on before the view's bend lines are
            // read.
            view.ShowSheetMetalBendNotes = true;
            doc.ViewZoomTo2(0, 0, 0, 0.0001, 0.0001, 0);

            //获取指定视图中的线
            if (view.GetBendLines() is not object[] objlines) { doc.ViewZoomtofit2(); return; }

            #region 加入图层
            // The layer is resolved before the part is opened, and hasLayer decides whether the
            // stubs and copied notes are moved onto it.
            var ilayerManager = (ILayerMgr)doc.GetLayerManager();
            var hasLayer = CheckOrCreateLayer(sketchName, ilayerManager);
            #endregion

            var refDoc = view.ReferencedDocument;
            if (refDoc == null) return;
            // If no sketch could be started, the referenced model is closed by file name and
            // nothing is drawn.
            if (CreateOrEditSketch(app, refDoc, sketchName) == null)
            {
                app.CloseDoc(Path.GetFileName(refDoc.GetPathName()));
                return;
            }

            // Receives the error code from ActivateDoc2 further down; it is not checked.
            int s = 0;
            //创建草图
            refDoc.ViewZoomTo2(0, 0, 0, 0.0001, 0.0001, 0);
            var skMgr = refDoc.SketchManager;
            var lines = objlines.OfType<ISketchLine>();
            // The drawing's file name, not the part's, is used in the error message added for a
            // failed line.
            var refModelName = Path.GetFileName(doc.GetPathName());
            foreach (var line in lines)
            {
                try
                {
                    // Bend lines whose bend direction is reported as 0 get no marks.
                    if (line.GetBendLineDirection() == 0)
                    {
                        continue;
                    }
                    var p1 = line.IGetStartPoint2();
                    var p2 = line.IGetEndPoint2();
                    // The X and Y of the view's bend-line points are used directly as sketch
                    // coordinates in the part, and Z is set to 0.
                    var (sX, sY) = (p1.X, p1.Y);
                    var (eX, eY) = (p2.X, p2.Y);

                    // Each bend line gets two stubs 0.015 long, one at each end, pointing inward,
                    // and the middle stays empty. The sizes are in SolidWorks API units, meters,
                    // so each stub is 15 mm.
                    CalculateEndPoints((sX, sY), (eX, eY), 0.015, out var end1, out var end2);
                    var relationMgr = skMgr.ActiveSketch.RelationManager;
                    var segment1 = skMgr.CreateLine(sX, sY, 0, end1.Item1, end1.Item2, 0);
                    //如果 创建不成功，可能方向需要反过来
                    if (segment1 is not null)
                    {
                        // Relations added while sketching are deleted, and the endpoints are then
                        // set back to the computed coordinates; SetPoint only writes a coordinate
                        // that differs.
                        relationMgr.DeleteAllRelations();
                        SetPoint(((ISketchLine)segment1).IGetStartPoint2(), (sX, sY));
                        SetPoint(((ISketchLine)segment1).IGetEndPoint2(), end1);
                    }
                    else
                    {
                        // If the reversed line also fails, segment1 stays null, SetPoint ignores
                        // the null points, and no layer is set for it.
                        segment1 = skMgr.CreateLine(end1.Item1, end1.Item2, 0, sX, sY, 0);
                        relationMgr.DeleteAllRelations();
                        SetPoint((segment1 as ISketchLine)?.IGetStartPoint2(), end1);
                        SetPoint((segment1 as ISketchLine)?.IGetEndPoint2(), (sX, sY));
                    }

                    // The second stub runs from its inner point toward the bend line's end point,
                    // with the same reversed retry as the first.
                    var segment2 = skMgr.CreateLine(end2.Item1, end2.Item2, 0, eX, eY, 0);
                    //如果 创建不成功，可能方向需要反过来
                    if (segment2 is not null)
                    {
                        relationMgr.DeleteAllRelations();
                        SetPoint(((ISketchLine)segment2).IGetStartPoint2(), end2);
                        SetPoint(((ISketchLine)segment2).IGetEndPoint2(), (eX, eY));
                    }
                    else
                    {
                        segment2 = skMgr.CreateLine(eX, eY, 0, end2.Item1, end2.Item2, 0);
                        relationMgr.DeleteAllRelations();
                        SetPoint((segment2 as ISketchLine)?.IGetStartPoint2(), (eX, eY));
                        SetPoint((segment2 as ISketchLine)?.IGetEndPoint2(), end2);
                    }

                    if (hasLayer)
                    {
                        // Stubs go on the 折弯标记 layer only when that layer exists or was created.
                        if (segment1 is not null) segment1.Layer = sketchName;
                        if (segment2 is not null) segment2.Layer = sketchName;
                    }
                }
                catch (Exception)
                {
                    // An exception on one bend line records a message and moves on to the next
                    // line; the sketch is still closed and saved below.
                    errors?.Add(refModelName + " 未能正确画出折弯标记");
                }
            }
            refDoc.ViewZoomtofit2();
            // Leaves the sketch, renames it to 折弯标记, adjusts suppression across the first two
            // configurations, saves and closes the referenced model.
            ExitSketchAndRename(app, refDoc, sketchName);

            // Returns to the drawing and its view so the new sketch can be selected there.
            app.ActivateDoc2(doc.GetPathName(), false, ref s);
            ((IDrawingDoc)doc).ActivateView(view.Name);
            // Makes the new sketch visible in the view through its full selection name.
            ChangeViewSketchVisibility(doc, view, sketchName, true);
            // When hasNote is set, each generated bend-line note is copied into a plain note with
            // the same text, position, justification, angle and leader settings, so the copy stays
            // after the generated notes are hidden at the end.
            if (hasNote)
            {
                ChangeViewSketchVisibility(doc, view, "折弯-线", true);
                view.ShowSheetMetalBendNotes = true;

                //处理折弯标注/镜面线折弯说明
                if (view.GetAnnotations() is not object[] notes)
                {
                    ChangeViewSketchVisibility(doc, view, "折弯-线", false);
                    view.ShowSheetMetalBendNotes = false;
                    doc.ViewZoomtofit2();
                    return;
                }

                foreach (var note in notes.OfType<Annotation>()
                    .Where(ann => ann.GetType() == (int)swAnnotationType_e.swNote)
                    .Select(ann => ann.IGetSpecificAnnotation() as Note))
                {
                    if (note != null && note.IsBendLineNote)
                    {
                        var text = note.GetText();

                        //创建一个新Note
                        var pt = (double[])note.GetTextPoint2();
                        var leader = note.IGetAnnotation();

                        // IInsertNote places the copy at the current insertion point, and
                        // SetTextPoint then moves it onto the original's text point.
                        Note ibendnote = doc.IInsertNote(text);
                        ibendnote.SetTextPoint(pt[0], pt[1], pt[2]);

                        ibendnote.SetTextJustification(note.GetTextJustification());
                        ibendnote.SetTextVerticalJustification(note.GetTextVerticalJustification());

                        var format = note.IGetTextFormat();
                        // CharHeight is in meters, so each copy is 1.5 mm smaller; for example,
                        // 0.0035 becomes 0.002.
                        format.CharHeight -= 0.0015;
                        ibendnote.ISetTextFormat(0, format);

                        ibendnote.Angle = note.Angle;
                        ibendnote.IGetAnnotation().SetLeader3(leader.GetLeaderStyle(), leader.GetLeaderSide(), leader.GetSmartArrowHeadStyle(),
                            leader.GetLeaderPerpendicular(), leader.GetLeaderAllAround(), leader.GetDashedLeader()
                            );

                        //添加到轮廓图层
                        if (hasLayer)
                            ibendnote.IGetAnnotation().Layer = sketchName;
                    }
                }
            }
            // Whether or not notes were copied, the bend-line sketches and the generated bend
            // notes end hidden, leaving only the marks and any copies.
            ChangeViewSketchVisibility(doc, view, "折弯-线", false);
            view.ShowSheetMetalBendNotes = false;
            doc.ViewZoomtofit2();
        }

        private static void SetPoint(SketchPoint point1, (double, double) point2)
        {
            // A null point, as from a failed reversed CreateLine, is ignored.
            if (point1 is null) return;
            //如果点相同不修改
            if (point1.X != point2.Item1) point1.X = point2.Item1;
            if (point1.Y != point2.Item2) point1.Y = point2.Item2;
        }

        /// <summary>
        /// InsertSketch(true) closes the active sketch, and the feature it produced is renamed.
        /// With two or more configurations, it is suppressed in the first and unsuppressed in the
        /// second. For example, with configurations A and B and A active, the sketch is suppressed
        /// in A, B becomes active, and the sketch is unsuppressed in B.
        /// </summary>
        private static void ExitSketchAndRename(ISldWorks app, ModelDoc2 doc, string newSketchName)
        {
            doc.ClearSelection2(true);
            doc.SketchManager.InsertSketch(true);
            var lastFeature = doc.Extension.GetLastFeatureAdded();

            lastFeature.Name = newSketchName;

            string[] config = (string[])doc.GetConfigurationNames();
            // With a single configuration, or when the last feature is not a Feature, no
            // suppression is changed.
            if (config.Length > 1 && lastFeature is Feature)
            {
                var firstConfig = config[0];
                var secondConfig = config[1];

                if (doc.IGetActiveConfiguration().Name == firstConfig)
                {
                    if (((bool[])lastFeature.IsSuppressed2((int)swInConfigurationOpts_e.swSpecifyConfiguration, new string[] { firstConfig }))
                        ?.FirstOrDefault() == false)
                    {
                        lastFeature.SetSuppression2((int)swFeatureSuppressionAction_e.swSuppressFeature,
                            (int)swInConfigurationOpts_e.swSpecifyConfiguration, new string[] { firstConfig });
                    }
                    //激活第二个配置
                    doc.ShowConfiguration2(secondConfig);
                }

                // The active configuration is read again, so this branch also runs right after the
                // switch from the first configuration. When a third or later configuration is
                // active, neither branch runs.
                if (doc.IGetActiveConfiguration().Name == secondConfig)
                {
                    if (((bool[])lastFeature.IsSuppressed2((int)swInConfigurationOpts_e.swSpecifyConfiguration, new string[] { secondConfig }))
                        ?.FirstOrDefault() == true)
                    {
                        lastFeature.SetSuppression2((int)swFeatureSuppressionAction_e.swUnSuppressFeature,
                            (int)swInConfigurationOpts_e.swSpecifyConfiguration, new string[] { secondConfig });
                    }
                }
            }

            // The model is rebuilt, saved without prompts and closed, so later calls reopen it.
            doc.ForceRebuild3(false);
            doc.SaveSilent();
            app.CloseDoc(doc.GetPathName());
        }

        public static ISketch CreateOrEditSketch(ISldWorks app, ModelDoc2 swDoc, string sketchName)
        {
            string refModelPathName = swDoc.GetPathName();

            // The model is opened invisibly only when HasOpened reports it is not already open; it
            // is then activated either way.
            if (!app.HasOpened(refModelPathName, out var partDoc))
                app.OpenInvisibleDoc(refModelPathName);
            int s = 0;
            app.ActivateDoc2(refModelPathName, false, ref s);
            var config = ((string[])swDoc.GetConfigurationNames())
                .LastOrDefault();
            // Shows the last configuration, the same one the visibility helpers use for their
            // suppression checks.
            swDoc.ShowConfiguration2(config);
            if (swDoc.GetAllFeat()
                .Where(f => f.GetTypeName2() == "ProfileFeature" && f.Name.StartsWith(sketchName))
                .FirstOrDefault() is IFeature existSketch)
            {
                // Only the first sketch whose name starts with sketchName is deleted, and only if
                // it could be selected.
                if (existSketch.Select2(false, 0))
                    swDoc.EditDelete();
            }

            //在第一个基准面上绘制草图
            swDoc.GetWorldRefPlaneFeat().FirstOrDefault().Select2(false, 0);
            swDoc.SketchManager.InsertSketch(true);

            // Returns null when no sketch is active, which CreateBendMarkLine treats as failure.
            return (ISketch)swDoc.SketchManager.ActiveSketch;
        }

        /// <summary>
        /// Turns a sketch-space point into view space: it applies the sketch-to-model transform
        /// first, then model-to-view, and the order of the two multiplications matters.
        /// </summary>
        private static IMathPoint SketchPointTransformToView(double[] point, MathTransform skeToModelTran, MathTransform modelToViewTran)
        {
            var model = ((IMathPoint)MathUtilityExtension.MathUtility
                .CreatePoint(point))
                .IMultiplyTransform(skeToModelTran);

            return ((IMathPoint)model)
                .IMultiplyTransform(modelToViewTran);
        }

        /// <summary>
        /// 从视图引用的源模型中，清除线
        /// </summary>
        private static void ClearSketch(IModelDoc2 doc, IView view, string sketchName)
        {
            // Without a referenced model this returns before the notes are cleared as well.
            if (view.ReferencedDocument is not ModelDoc2 refDoc) return;
            if (refDoc.GetAllFeat()
                .Where(f => f.GetTypeName2() == "ProfileFeature" && f.Name.StartsWith(sketchName))
                .FirstOrDefault() is IFeature existSketch)
            {
                // Only the first matching sketch is deleted, the same rule CreateOrEditSketch
                // uses.
                if (existSketch.Select2(false, 0))
                    refDoc.EditDelete();
            }

            //删除自动生成的折弯说明
            if (view.GetAnnotations() is object[] notes)
            {
                // Selection is cleared so that EditDelete removes only the notes whose text
                // contains "°  R ".
                doc.ClearSelection2(true);
                foreach (var note in notes.OfType<Annotation>()
                    .Where(ann => ann.GetType() == (int)swAnnotationType_e.swNote)
                    .Select(ann => ann.IGetSpecificAnnotation() as Note))
                {
                    if (note != null && note.GetText().Contains("°  R "))
                    {
                        note.IGetAnnotation().Select(true);
                    }
                }
                doc.EditDelete();
            }
        }

        /// <summary>
        /// Returns the points lying extend along the line inward from each end; a zero-length line
        /// returns both input points unchanged.
        /// </summary>
        private static void CalculateEndPoints((double X, double Y) p1, (double X, double Y) p2,
                        double extend, out (double, double) end1, out (double, double) end2)
        {
            double dx = p2.X - p1.X;
            double dy = p2.Y - p1.Y;
            double length = Math.Sqrt(dx * dx + dy * dy);
            if (length == 0)
            {
                end1 = p1;
                end2 = p2;
                return;
            }
            // 单位方向向量
            double ux = dx / length;
            double uy = dy / length;

            // 从 p1 延伸出的端点
            end1 = (p1.X + extend * ux, p1.Y + extend * uy);
            // 从 p2 反向延伸出的端点
            end2 = (p2.X - extend * ux, p2.Y - extend * uy);
        }

        private static IReadOnlyList<SheetProperties> ReplaceDrawingTemplate(this IModelDoc2 doc, ISldWorks swApp)
        {
            var drawingDoc = (IDrawingDoc)doc;
            //模板替换
            IModelDoc2 refDoc = null;
            // GetViews returns one array per sheet, and only the first sheet's views are searched
            // for a referenced model.
            if (drawingDoc.GetViews() is object[] sheetViews
                && sheetViews.Length > 0
                && sheetViews[0] is object[] views)
            {
                refDoc = views.OfType<IView>()
                              .FirstOrDefault(v => v.ReferencedDocument is not null)
                              ?.ReferencedDocument;
            }
            if (refDoc == null)
                throw new NullReferenceException("没能找到视图依赖模型");

            // Parts not marked 组合件 need DrawingTemplateFile, parts marked 组合件 need
            // AssemblyDrawingTemplateFile, and all others need TopAssemblyDrawingTemplateFile.
            // These are the same rules GetSuitableDrawingTemplateFile applies when choosing the
            // file.
            var useDefaultTemplate = refDoc is IPartDoc && !refDoc.IsSheetMetalPartByKeyValue("零件类别", "组合件");
            var settings = GalroLioIoc.Default.GetService<SettingsViewModel>();
            if (useDefaultTemplate)
            {
                if (!File.Exists(settings.DrawingTemplateFile))
                    throw new FileNotFoundException("没找到配置的默认工程图模板，请前往设置进行修改！");
            }
            else
            {
                bool isFlatPatternAssembly = refDoc.IsSheetMetalPartByKeyValue("零件类别", "组合件");
                if (isFlatPatternAssembly)
                {
                    if (!File.Exists(settings.AssemblyDrawingTemplateFile))
                        throw new FileNotFoundException("没找到配置的默认工程图模板，请前往设置进行修改！");
                }
                else
                {
                    if (!File.Exists(settings.TopAssemblyDrawingTemplateFile))
                        throw new FileNotFoundException("没找到配置的默认工程图模板，请前往设置进行修改！");
                }
            }
            var templatePath = GetOrCreateSlddrtSheetTemplate(swApp, settings, refDoc);

            var sheetNames = (drawingDoc.GetSheetNames() as object[])
                .Cast<string>();
            var sheetProperties = new List<SheetProperties>();

            foreach (var sheetName in sheetNames)
            {
                var sheet = drawingDoc.Sheet[sheetName];
                var properties = sheet.GetPropertiesEx();

                //检查第一视角和第三视角
                var isFirstAngle = settings.SelectedDrawingAngleType == DrawingAngleType.Draing1st;
                // When the sheet's projection differs from the setting, it is flipped with a
                // custom template setting while paper size, scale and size are kept.
                if (properties.FirstAngle != isFirstAngle)
                {
                    sheet.SetProperties(properties.PaperSize, (int)swDwgTemplates_e.swDwgTemplateCustom,
                        properties.Scale1, properties.Scale2,
                        !properties.FirstAngle, properties.Width, properties.Height);
                }

                //修改后的属性替换到之前的
                properties = sheet.GetPropertiesEx();
                sheetProperties.Add(properties);

                // The template is replaced and reloaded only when its full path differs from the
                // chosen one.
                if (sheet.GetTemplateName() != templatePath)
                {
                    sheet.SetTemplateName(templatePath);
                    sheet.ReloadTemplate(false);
                }
            }

            return sheetProperties;


        }

        /// <summary>
        /// 引用模型适用的工程图模板：零件类别=组合件 用装配体模板，零件用默认模板，其余装配体用总装配体模板
        /// </summary>
        internal static string GetSuitableDrawingTemplateFile(SettingsViewModel settings, IModelDoc2 refDoc)
        {
            // The 组合件 check comes first, so a part carrying that property value gets the assembly
            // template, not the part template.
            if (refDoc.IsSheetMetalPartByKeyValue("零件类别", "组合件"))
            {
                return settings.AssemblyDrawingTemplateFile;
            }
            return refDoc is IPartDoc ?
                settings.DrawingTemplateFile :
                settings.TopAssemblyDrawingTemplateFile;
        }

        private static string GetOrCreateSlddrtSheetTemplate(ISldWorks swApp, SettingsViewModel settings, IModelDoc2 refDoc)
        {
            IDrawingDoc drawingDoc = null;
            string suitableDrawingTemplateFile = GetSuitableDrawingTemplateFile(settings, refDoc);
            #region ViewOnly处理

            // For first-angle projection, a sibling file with ".VIEW1" before the extension is
            // preferred when it exists. For example, "Tpl\Part.drwdot" becomes
            // "Tpl\Part.VIEW1.drwdot".
            if (settings.SelectedDrawingAngleType is DrawingAngleType.Draing1st)
            {
                var viewOnlyFile = Path.ChangeExtension(suitableDrawingTemplateFile, ".VIEW1" + Path.GetExtension(suitableDrawingTemplateFile));
                if (File.Exists(viewOnlyFile))
                    suitableDrawingTemplateFile = viewOnlyFile;
            }

            #endregion

            try
            {
                var template = Path.ChangeExtension(suitableDrawingTemplateFile, ".slddrt");
                // A .slddrt with the same base name next to the drawing template is used as is.
                // Otherwise the template is opened, its current sheet format is saved into the
                // GalroLio folder under ApplicationData, and any file already there is replaced.
                // This repeats on every call while no sibling .slddrt exists.
                if (!File.Exists(template))
                {
                    drawingDoc = (IDrawingDoc)swApp.OpenDocEx(suitableDrawingTemplateFile);
                    var sheet1 = (ISheet)drawingDoc.GetCurrentSheet();

                    template = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "GalroLio", Path.GetFileName(template));
                    if (File.Exists(template))
                        File.Delete(template);
                    if (sheet1.SaveFormat(template))
                    {
                        return template;
                    }
                    else
                    {
                        throw new FileNotFoundException("无法生成图纸(Sheet)模板！");
                    }
                }
                return template;
            }
            catch (Exception)
            {
                // Every failure inside the try block, including the FileNotFoundException above,
                // is rethrown as a plain Exception naming the drawing template path.
                throw new Exception("未找到图纸模板，根据工程图模板生成图纸模板失败！" + suitableDrawingTemplateFile);
            }
            finally
            {
                // A template opened here is closed by file name even when saving failed.
                if (drawingDoc != null)
                    swApp.CloseDoc(Path.GetFileName(((IModelDoc2)drawingDoc).GetPathName()));
            }
        }

        /// <summary>
        /// Deletes the dangling dimensions in every view of every sheet; each view's deletion
        /// starts from a cleared selection.
        /// </summary>
        private static void ClearHangOnDimensions(this IModelDoc2 doc)
        {
            var drawingDoc = (IDrawingDoc)doc;
            var sheetNames = (drawingDoc.GetSheetNames() as object[])?.Cast<string>();
            if (sheetNames != null)
                foreach (var name in sheetNames)
                {
                    var sheet = drawingDoc.Sheet[name];
                    var swViews = (sheet.GetViews() as object[])?.Cast<IView>();
                    if (swViews != null)
                        foreach (var swView in swViews)
                        {
                            var dims = GetViewDimensions(swView);
                            if (dims != null)
                            {
                                var ds = dims.Where(d => (d.GetAnnotation() as Annotation)?.IsDangling() ?? false).ToList();
                                doc.ClearSelection();
                                foreach (var d in ds)
                                    d.Select(doc, true, 0);
                                doc.DeleteSelection(false);
                            }
                        }
                }
        }

        /// <summary>
        /// 查找工程图
        /// </summary>
        /// <exception cref="FileNotFoundException"></exception>
        /// <exception cref="NotSupportedException"></exception>
        public static string FindReferenceDrawing(ISldWorks swApp, string filePathName)
        {
            // A null or empty path throws FileNotFoundException.
            if (string.IsNullOrEmpty(filePathName))
                throw new FileNotFoundException("当前文档还未保存：" + filePathName);

            string ext = Path.GetExtension(filePathName);
            // The extension check ignores case, so ".SLDPRT" is accepted.
            if (!string.Equals(ext, ".sldprt", StringComparison.OrdinalIgnoreCase) &&
                !string.Equals(ext, ".sldasm", StringComparison.OrdinalIgnoreCase))
                throw new NotSupportedException("不支持的格式！");

            string dirName = Path.GetDirectoryName(filePathName)!;
            string baseName = Path.GetFileNameWithoutExtension(filePathName);

            // 优先检查同名 slddrw（快速命中常见场景）
            string guess = Path.Combine(dirName, baseName + ".slddrw");
            // The drawing with the same base name is checked first. A drawing counts only if one
            // of its dependencies is exactly equal to filePathName, and that string comparison is
            // case-sensitive.
            if (File.Exists(guess) &&
                (swApp.GetDocumentDependencies2(guess, true, true, true) as string[])?
                    .Any(p => p == filePathName) == true)
                return guess;

            // 遍历目录查找依赖
            foreach (var drwPath in Directory.GetFiles(dirName, "*.slddrw"))
            {
                if ((swApp.GetDocumentDependencies2(drwPath, true, true, true) as string[])?
                    .Any(p => p == filePathName) == true)
                    return drwPath;
            }
            return null;
        }

        /// <summary>
        /// Selects every display dimension on a sheet across all of its views, then aligns them;
        /// each sheet is selected and aligned on its own.
        /// </summary>
        private static void AlignSelectedDimension(this IModelDoc2 doc)
        {
            var drawingDoc = (IDrawingDoc)doc;
            var sheetNames = (drawingDoc.GetSheetNames() as object[])?.Cast<string>();
            if (sheetNames != null)
                foreach (var name in sheetNames)
                {
                    var sheet = drawingDoc.Sheet[name];
                    var swViews = (sheet.GetViews() as object[])?.Cast<IView>();
                    if (swViews != null)
                    {
                        // isFirst resets per sheet, so the first dimension on each sheet replaces
                        // the previous selection and the rest are appended.
                        var isFirst = true;
                        foreach (var swView in swViews)
                        {
                            var dims = GetViewDimensions(swView);
                            if (dims != null)
                            {
                                foreach (var dim in dims)
                                {
                                    if (isFirst)
                                    {
                                        dim.Select(doc, false, 0);
                                        isFirst = false;
                                    }
                                    else
                                        dim.Select(doc, true, 0);
                                }
                            }
                        }
                        // Runs even when a sheet had no dimensions to select.
                        doc.Extension.AlignDimensions(0, 0.001);
                    }
                }
        }

        private static List<IDisplayDimension> GetViewDimensions(IView view)
        {
            // Returns null for a null view or when GetDisplayDimensions does not return an array;
            // otherwise a list of only the IDisplayDimension entries.
            var dims = (view?.GetDisplayDimensions() as object[])?.OfType<IDisplayDimension>();
            return dims?.ToList();
        }

        public static bool Select(this IDisplayDimension displayDimension, IModelDoc2 doc, bool append, int mark)
        {
            // Selects the dimension by its selection name with type "DIMENSION" and returns
            // whether SelectByID2 succeeded; append and mark are passed through.
            var name = displayDimension.GetNameForSelection();
            return doc.Extension.SelectByID2(name, "DIMENSION", 0, 0, 0, append, mark, null, 0);
        }
        #endregion
    }
}
