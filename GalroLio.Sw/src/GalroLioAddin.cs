/*
 * Opens, renames, inserts and updates SolidWorks documents for the add-in, working through the
 * running SolidWorks session (`Application.Sw`) and its active document. `Open` and `Insert` work
 * inside that session. `RenameConflict` works on files through the Document Manager instead,
 * without loading them in the UI. It appends a suffix to the top document and, depth-first, to
 * every component file. It moves each renamed model's same-named `.SLDDRW` drawing along with it
 * and repoints references. `UpdateActiveDocParameter` solves a `ParameterContext` and applies the
 * results to the active document in ordered batches, with a rebuild after each batch. It then
 * post-processes sheet metal, cleans the model for non-admin users and saves silently.
 */
namespace GalroLio.Sw
{
    using GalroLio.Client;
    using GalroLio.Client.Models;
    using GalroLio.Controls;
    using GalroLio.Controls.Utils;
    using GalroLio.CADUtils;
    using GalroLio.Sw.Controls;
    using GalroLio.Sw.Properties;
    using GalroLio.Sw.Utils;
    using Microsoft.Extensions.DependencyInjection;
    using NPOI.SS.UserModel;
    using Serilog;
    using Serilog.Core;
    using Serilog.Events;
    using SolidWorks.Interop.sldworks;
    using SolidWorks.Interop.swconst;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Runtime.InteropServices;
    using System.Runtime.InteropServices.ComTypes;
    using System.Threading;
    using System.Windows.Forms;
    using Xarial.XCad.Base;
    using Xarial.XCad.Base.Attributes;
    using Xarial.XCad.SolidWorks;
    using Xarial.XCad.SolidWorks.UI;
    using Xarial.XCad.SolidWorks.UI.Commands;
    using Xarial.XCad.SwDocumentManager;
    using Xarial.XCad.SwDocumentManager.Documents;

    public sealed partial class GalroLioAddin : SwAddInEx, GalroLio.Controls.IHostApplication, GalroLio.Sw.Controls.ISwTemplatesService
    {
        private ISwTaskPane<TaskpanePage> _pane;
        private static Logger _logger;
        private System.Windows.Forms.Integration.ElementHost _paneElementHost;
        private IntPtr _swWindowHandle;

        /// <summary>
        /// Opens a file in the session and optionally gives it a new name. Assemblies are renamed
        /// in place with `RenameDocument`, and their drawing is moved with them. Other document
        /// types are written with `SaveAs`. Any failure is raised as an exception with a readable
        /// message.
        /// </summary>
        public void Open(string filePathName, string saveAsFile = null)
        {
            // `OpenDoc7` returns null on failure and leaves the reason in `spec.Error`, which the
            // branch below turns into a message.
            var spec = (IDocumentSpecification)Application.Sw.GetOpenDocSpec(filePathName);
            var doc = Application.Sw.OpenDoc7(spec);
            if (doc == null)
            {
                var err = (swFileLoadError_e)spec.Error;
                // Only the future-version error gets a dedicated message; any other error is shown
                // by its enum name.
                string errMsg = err == swFileLoadError_e.swFutureVersion ? $"当前模型模板是由未来版本的Solidworks创建的，无法打开。" : err.ToString();
                throw new Exception($"文件打开错误：{errMsg}");
            }
            // Renaming is skipped when `saveAsFile` is null, blank or equal to the source path,
            // leaving the document only opened.
            if (!string.IsNullOrWhiteSpace(saveAsFile) && saveAsFile != filePathName)
            {
                if (doc.GetTypeEx() == swDocumentTypes_e.swDocASSEMBLY)
                {
                    ((IComponent2)doc.ConfigurationManager.ActiveConfiguration.GetRootComponent())?.Select2(false, 0);
                    // Only the base name is passed. For example, `D:\x\Cab_2.SLDASM` yields
                    // `Cab_2`, so the folder and extension of `saveAsFile` play no part in the
                    // rename.
                    var res = (swRenameDocumentError_e)doc.Extension.RenameDocument(Path.GetFileNameWithoutExtension(saveAsFile));
                    if (res != swRenameDocumentError_e.swRenameDocumentError_None)
                    {
                        throw new Exception($"无法另存为新名称：{res}");
                    }
                    // A drawing is matched by sharing the model's base name in the same folder.
                    // For example, `Cab.SLDASM` pairs with `Cab.SLDDRW`, which moves to
                    // `Cab_2.SLDDRW` only when that target does not already exist. The file is
                    // moved first, so `ReplaceReferencedDocument` edits the drawing at its new
                    // path.
                    var fileDrx = Path.ChangeExtension(filePathName, ".SLDDRW");
                    var saveAsDrx = Path.ChangeExtension(saveAsFile, ".SLDDRW");
                    if (File.Exists(fileDrx) && !File.Exists(saveAsDrx))
                    {
                        File.Move(fileDrx, saveAsDrx);
                        Application.Sw.ReplaceReferencedDocument(saveAsDrx, filePathName, saveAsFile);
                    }
                }
                else
                {
                    // Non-assemblies are written to the new path with `SaveAs`; a false return
                    // becomes an exception.
                    if (!doc.SaveAs(saveAsFile))
                    {
                        throw new Exception($"无法另存为新名称：{saveAsFile}");
                    }
                }
            }
        }

        /// <summary>
        /// Renames a model and its components on disk through the Document Manager and returns the
        /// final path. `newNames` receives each old component path mapped to its new path. For
        /// example, `C:\p\Cab.SLDASM` with a null `saveAsFile` and suffix `_2` returns
        /// `C:\p\Cab_2.SLDASM`, and the original file is deleted.
        /// </summary>
        public string RenameConflict(string filePathName, string saveAsFile, string suffix, out IDictionary<string, string> newNames)
        {
            ISwDmApplication dmApp = null;
            newNames = new Dictionary<string, string>();
            try
            {
                // The Document Manager application is created inside `try` so that `finally` can
                // close it. If creation throws, it stays null and the `?.` below skips the close.
                dmApp = SwDmApplicationFactory.Create("<DOCUMENT_MANAGER_LICENSE_KEY>");

                using (var doc = dmApp.Documents.Open(filePathName)
                    ?? throw new Exception($"未能打开文件：{filePathName}"))
                {
                    // With no target given, the source path is the base, so the suffix alone
                    // produces the new name.
                    if (string.IsNullOrEmpty(saveAsFile))
                    {
                        saveAsFile = filePathName;
                    }
                    // The suffix is appended unless the custom property `是否重命名` exists and equals
                    // `否`. A missing property or a null value both count as "rename". An empty
                    // suffix leaves the path unchanged.
                    if (!doc.Properties.TryGet("是否重命名", out var renameProperty) || renameProperty.Value?.ToString() != "否")
                    {
                        saveAsFile = Path.Combine(Path.GetDirectoryName(saveAsFile),
                            Path.GetFileNameWithoutExtension(saveAsFile) + suffix + Path.GetExtension(saveAsFile));
                    }
                    if (doc is ISwDmAssembly dmAss)
                    {
                        if (!string.IsNullOrEmpty(suffix))
                        {
                            // Components are renamed and the references repointed before the
                            // assembly itself is saved, so the saved file already points to the
                            // new component names.
                            GetAllComps(dmAss, dmApp, newNames, suffix);
                        }
                        // Writing the copy and then deleting the source acts as a move. When the
                        // paths are equal, the file is simply saved over itself.
                        doc.SaveAs(saveAsFile);
                        if (filePathName != saveAsFile)
                        {
                            File.Delete(filePathName);
                        }
                        // The drawing move mirrors `Open`. The drawing's stored reference is found
                        // by file name, ignoring case, because its folder may differ from
                        // `filePathName`; the full path is used as a fallback when no name
                        // matches.
                        var fileDrx = Path.ChangeExtension(filePathName, ".SLDDRW");
                        var saveAsDrx = Path.ChangeExtension(saveAsFile, ".SLDDRW");
                        if (File.Exists(fileDrx) && !File.Exists(saveAsDrx))
                        {
                            File.Move(fileDrx, saveAsDrx);
                            using var drawing = dmApp.Documents.Open(saveAsDrx) as ISwDmDrawing;
                            if (drawing != null)
                            {
                                var refs = (string[])drawing.Document.GetAllExternalReferences(dmApp.SwDocMgr.GetSearchOptionObject());
                                var fileRef = refs.FirstOrDefault(r => string.Equals(Path.GetFileName(r), Path.GetFileName(filePathName), StringComparison.OrdinalIgnoreCase)) ?? filePathName;
                                drawing.Document.ReplaceReference(fileRef, saveAsFile);
                                drawing.Save();
                            }
                        }
                    }
                    else
                    {
                        doc.SaveAs(saveAsFile);
                    }
                    doc.Close();
                    return saveAsFile;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                // Runs on success and on failure, so the Document Manager is closed either way.
                dmApp?.Close();
            }
        }

        /// <summary>
        /// Walks the active configuration depth-first and fills `newNames`. For each assembly
        /// visited, it moves the renamed files it references, repoints and saves those references,
        /// and moves their drawings. A sub-assembly is updated and saved at its old path during
        /// recursion. The parent's reference loop then moves it to its new name.
        /// </summary>
        private static void GetAllComps(ISwDmAssembly assembly, ISwDmApplication swDmApp, IDictionary<string, string> newNames, string suffix)
        {
            // Only the active configuration's components are visited; components that appear only
            // in other configurations are never renamed.
            foreach (var comp in assembly.Configurations.Active.Components.Cast<ISwDmComponent>())
            {
                using var doc = comp.ReferencedDocument;
                // Testing values as well as keys stops a file reached under its new path from
                // being renamed twice. For example, `Bolt_2.SLDPRT` never becomes
                // `Bolt_2_2.SLDPRT`.
                if (!doc.IsCommitted || newNames.ContainsKey(doc.Path) || newNames.Values.Contains(doc.Path))
                {
                    continue;   // 同一文件（多个实例、被多个子装配体共用）只处理一次
                }
                // Same property rule as the top document. A component marked `否` keeps its name,
                // but an assembly marked `否` is still recursed below, so its children can be
                // renamed.
                if (!doc.Properties.TryGet("是否重命名", out var renameProperty) || renameProperty.Value?.ToString() != "否")
                {
                    var compFile = doc.Path;
                    // The new file stays in the same folder. For example, `C:\p\Bolt.SLDPRT` with
                    // `_2` becomes `C:\p\Bolt_2.SLDPRT`.
                    var newCompFile = Path.Combine(Path.GetDirectoryName(compFile),
                        Path.GetFileNameWithoutExtension(compFile) + suffix + Path.GetExtension(compFile));
                    newNames[compFile] = newCompFile;
                }
                if (doc is ISwDmAssembly dmAss)
                {
                    GetAllComps(dmAss, swDmApp, newNames, suffix);
                }
            }
            // References are read from this assembly's file and matched by exact full path against
            // the keys of `newNames`. A reference stored under a differently written path is left
            // as is.
            var externalRefs = (string[])assembly.Document.GetAllExternalReferences(swDmApp.SwDocMgr.GetSearchOptionObject());
            foreach (var externalRef in externalRefs)
            {
                if (newNames.TryGetValue(externalRef, out var newName))
                {
                    if (File.Exists(externalRef))
                    {
                        File.Move(externalRef, newName);   // 被别的子装配体共用的文件已经移过
                    }
                    // Saving after each replacement writes the change to the assembly file at its
                    // current path.
                    assembly.Document.ReplaceReference(externalRef, newName);
                    assembly.Save();
                    // Same drawing handling as in `RenameConflict`, applied to each renamed
                    // component.
                    var fileDrx = Path.ChangeExtension(externalRef, ".SLDDRW");
                    var saveAsDrx = Path.ChangeExtension(newName, ".SLDDRW");
                    if (File.Exists(fileDrx) && !File.Exists(saveAsDrx))
                    {
                        File.Move(fileDrx, saveAsDrx);
                        using var drawing = swDmApp.Documents.Open(saveAsDrx) as ISwDmDrawing;
                        if (drawing != null)
                        {
                            var refs = (string[])drawing.Document.GetAllExternalReferences(swDmApp.SwDocMgr.GetSearchOptionObject());
                            var fileRef = refs.FirstOrDefault(r => string.Equals(Path.GetFileName(r), Path.GetFileName(externalRef), StringComparison.OrdinalIgnoreCase)) ?? externalRef;
                            drawing.Document.ReplaceReference(fileRef, newName);
                            drawing.Save();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// `ActivateDoc2` reports failure through the `ref` code; a nonzero code is raised using
        /// its enum name.
        /// </summary>
        public void Activate(string fileName)
        {
            int res = 0;
            Application.Sw.ActivateDoc2(fileName, true, ref res);
            if (res != 0)
            {
                var err = (swActivateDocError_e)res;
                throw new Exception($"无法激活文档！{err}");
            }
        }

        public void CloseDoc(string fileName)
        {
            Application.Sw.CloseDoc(fileName);
        }

        /// <summary>
        /// Adds a file as a component of the active assembly. It requires that an assembly is
        /// active and has already been saved, which `GetModelDirectory` reports as a non-empty
        /// folder.
        /// </summary>
        public void Insert(string filePathName)
        {
            var doc = Application.Sw.IActiveDoc2
                ?? throw new InvalidOperationException("请打开装配体后插入！");
            if (doc.GetType() != (int)swDocumentTypes_e.swDocASSEMBLY)
            {
                throw new InvalidOperationException("当前不是装配体，请打开一个装配体然后插入！");
            }
            if (string.IsNullOrEmpty(GetModelDirectory()))
            {
                throw new InvalidOperationException("请保存当前装配体后再插入！");
            }
            var spec = (IDocumentSpecification)Application.Sw.GetOpenDocSpec(filePathName)
                ?? throw new InvalidOperationException($"无法打开文件{filePathName}");
            // Documents of the inserted type are opened hidden. `finally` restores visibility even
            // when opening or adding fails.
            Application.Sw.DocumentVisible(false, spec.DocumentType);
            try
            {
                spec.Silent = true;
                // The new document is added by its title at the origin, with an empty
                // configuration name.
                var newDoc = Application.Sw.OpenDoc7(spec)
                    ?? throw new InvalidOperationException("无法打开文档！");
                ((IAssemblyDoc)doc).AddComponent4(newDoc.GetTitle(), "", 0, 0, 0);
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                Application.Sw.DocumentVisible(true, spec.DocumentType);
            }
        }

        /// <summary>
        /// Returns an empty string both when no document is active and when the active one has
        /// never been saved; `Insert` relies on this to reject unsaved assemblies.
        /// </summary>
        public string GetModelDirectory()
        {
            var doc = Application.Sw.IActiveDoc2;
            if (doc == null)
            {
                return "";
            }
            var fileName = doc.GetPathName();
            if (string.IsNullOrWhiteSpace(fileName))
            {
                return "";
            }
            return Path.GetDirectoryName(fileName);
        }

        /// <summary>
        /// Returns an empty string when no document is active; an unsaved document yields whatever
        /// `GetPathName` reports.
        /// </summary>
        public string GetActiveDoc()
        {
            var doc = Application.Sw.IActiveDoc2;
            if (doc == null)
            {
                return "";
            }
            return doc.GetPathName();
        }

        /// <summary>
        /// Repeats through recursion. After one assembly is saved and closed, the next active
        /// document is checked in turn. It stops at the first answer of No, at a non-assembly, or
        /// when no document remains.
        /// </summary>
        public void CloseActiveAssembly()
        {
            var doc = Application.Sw.IActiveDoc2;
            if (doc == null)
            {
                return;
            }
            if (doc.GetTypeEx() == swDocumentTypes_e.swDocASSEMBLY)
            {
                if (MessageBox.Show("当前打开了装配体， 是否保存并关闭？", "电气柜智能研发设计平台", MessageBoxButtons.YesNo) == DialogResult.Yes)
                {
                    doc.SaveSilent();
                    Application.Sw.CloseDoc(doc.GetTitle());
                    CloseActiveAssembly();
                }
            }
        }

        /// <summary>
        /// Applies solved parameters to the active document in a fixed order, rebuilding after each
        /// batch. First come the results marked `是`, then results are written to SolidWorks, then
        /// the other rebuild groups in order, then component parameters. Sheet metal
        /// post-processing, cleanup and a silent save follow. With `isTest` set, it stops after
        /// solving and logging.
        /// </summary>
        public void UpdateActiveDocParameter(SwTemplateModelDataItem templateModelDataItem, ParameterContext parameterContext, Serilog.ILogger logger = null, IProgressExtend progressExtend = null, CancellationToken cancellationToken = default, bool isTest = false)
        {
            Application.Sw.WithApiDocState(doc =>
            {
                // The folder holding the material file is added to the material database locations
                // so that materials referenced later can be found.
                AddDirectoryToSW(Application.Sw, Path.GetDirectoryName(MaterialUtils.FileLocation), swUserPreferenceStringValue_e.swFileLocationsMaterialDatabases, true);
                logger?.Information("计算参数中...");
                var results = parameterContext.Solve();
                // Only document-level, executable results are logged here; component results are
                // handled in their own batch later.
                foreach (var er in results.Where(er => !er.ForComponent && er.ModelParameter.AllowExecute))
                {
                    var pName = er.ModelParameter.ParameterName;
                    var value = er.Value;
                    var cName = er.ModelParameter.ComponentName;
                    if (string.IsNullOrEmpty(cName))
                    {
                        cName = doc.GetTitle();
                    }
                    if (er.HasError)
                    {
                        logger?.Error($"{cName}-{pName}: {value} => {er.Exception?.Message}");
                    }
                    else
                    {
                        logger?.Information($"{cName}-{pName}: {value}");
                    }
                }
                logger?.Information("所有参数计算完成！");
                // The test mode returns before anything is written, so the document is neither
                // changed nor saved.
                if (isTest)
                {
                    return;
                }

                // 更新参数
                var expressionFilePath = doc.GetPathName();
                // The context gets the document, its folder and each distinct component name, and
                // every batch below shares it.
                var updaterContext = new SwParameterUpdaterContext(doc, Path.GetDirectoryName(expressionFilePath), parameterContext.ModelParameters.Select(p => p.ComponentName).Distinct(), logger, progressExtend);
                // 抑制分组
                IReadOnlyList<ExpressionResult> dCommonParams = [.. results.Where(er => !er.ForComponent && er.ModelParameter.AllowExecute && er.ModelParameter.AllowRebuild == "是")];
                // Within each batch, suppression states are updated before parameter values.
                UpdateSuppressedState(progressExtend, dCommonParams, updaterContext, logger, cancellationToken);
                // 更新参数
                UpdateParameterGroup(progressExtend, dCommonParams, updaterContext, logger, cancellationToken);

                // 写入SW
                WriteParametersToSw(doc, templateModelDataItem, parameterContext);

                // 重建
                if (doc.Extension.NeedsRebuild2 != (int)swModelRebuildStatus_e.swModelRebuildStatus_FullyRebuilt)
                {
                    // A rebuild runs only when SolidWorks reports the model as not fully rebuilt.
                    // `RefreshComponents` follows so the context sees the rebuilt components.
                    doc.EditRebuild3();
                    updaterContext.RefreshComponents();
                }

                // 开始分组参数
                foreach (var g in results.Where(er => !er.ForComponent && er.ModelParameter.AllowExecute)
                    .GroupBy(er => er.ModelParameter.AllowRebuild)
                    .Where(g => g.Key != "是")
                    .OrderBy(g => int.TryParse(g.Key, out int order) ? (0, order, g.Key) : g.Key == "否" || string.IsNullOrEmpty(g.Key) ? (2, 0, g.Key) : (1, 0, g.Key)))
                {
                    // Groups arrive ordered by a tuple. Numeric keys come first, by value. Other
                    // text follows. `否`, null and empty keys come last. For example, `10`, `2`,
                    // `A`, `否` are processed as `2`, `10`, `A`, `否`.
                    UpdateSuppressedState(progressExtend, g, updaterContext, logger, cancellationToken);
                    // 更新参数
                    UpdateParameterGroup(progressExtend, g, updaterContext, logger, cancellationToken);
                    // 重建
                    if (doc.Extension.NeedsRebuild2 != (int)swModelRebuildStatus_e.swModelRebuildStatus_FullyRebuilt)
                    {
                        doc.EditRebuild3();
                        updaterContext.RefreshComponents();
                    }
                }

                // 更新零部件参数
                IReadOnlyList<ExpressionResult> cResults = [.. results.Where(er => er.ForComponent && er.ModelParameter.AllowExecute)];
                if (cResults.Any())
                {
                    // Component results are solved against the current model first and then
                    // applied, only when at least one exists.
                    SolveParametersForComponent(progressExtend, cResults, updaterContext, logger, cancellationToken);
                    UpdateParameterGroup(progressExtend, cResults, updaterContext, logger, cancellationToken);
                    // 重建
                    if (doc.Extension.NeedsRebuild2 != (int)swModelRebuildStatus_e.swModelRebuildStatus_FullyRebuilt)
                    {
                        doc.EditRebuild3();
                        updaterContext.RefreshComponents();
                    }
                }

                // Bends are updated before a full forced rebuild and redraw, so the sheet metal
                // steps below see current geometry.
                BendUtils.UpdateBend(doc, logger, cancellationToken);
                doc.ForceRebuild3(false);
                doc.GraphicsRedraw2();
                // 处理特征合并以及角撑板合并出来的角撑
                UpdateSheetMetalConfig(doc, logger);
                // Corner relief and unfold bounding sizes are handled after the flat-pattern
                // configurations are updated.
                CornerTrimUtils.UpdateCornerReliefForAssembly(doc, logger, cancellationToken);
                RefreshUnfoldBoundingSize(doc, logger);
                var isAdmin = GalroLioIoc.Default.GetService<GalroLioClient>().LoginData?.IsAdmin() == true;
                // A missing login counts as non-admin, so cleanup runs. Parameters marked
                // undeletable are grouped by component name and passed to the cleanup.
                if (!isAdmin)
                {
                    // 数据清洗
                    ModelClearUtils.ClearModel(doc, results.Where(p => p.ModelParameter.Undeletable)
                        .GroupBy(p => p.ModelParameter.ComponentName, p => p.ModelParameter), true, true, true, true, logger);
                }
                logger?.Information("参数更新完成！");
                doc.Extension.EditRebuildAll();
                int err = 0;
                int wrn = 0;
                // The save is silent, and its error and warning codes are not inspected.
                doc.Save3((int)(swSaveAsOptions_e.swSaveAsOptions_Silent), ref err, ref wrn);

            }, true);
        }

        /// <summary>
        /// Applies `UnsuppressFlatPatternsInFlatConfigs` to a part, or to each distinct,
        /// unsuppressed, non-virtual sheet metal component of an assembly. Other document types
        /// pass through. Errors are logged rather than thrown, so the parameter update continues.
        /// </summary>
        private void UpdateSheetMetalConfig(IModelDoc2 doc, Serilog.ILogger logger)
        {
            try
            {
                if (doc is IAssemblyDoc)
                {
                    var comparer = new ComponentEqualityComparer();
                    // `Distinct` with the comparer collapses components that it treats as equal,
                    // so each is processed once.
                    foreach (var comp in doc.GetAllComp(false, false)
                        .Where(c => !c.IsVirtual && c.GetSuppression() != (int)swComponentSuppressionState_e.swComponentSuppressed && c?.IGetModelDoc()?.IsSheetMetalPart() == true)
                        .Distinct(comparer))
                    {
                        if (comp.IGetModelDoc() is ModelDoc2 compDoc)
                        {
                            UnsuppressFlatPatternsInFlatConfigs(compDoc, logger);
                        }
                    }
                }
                else if (doc.GetType() == (int)swDocumentTypes_e.swDocPART)
                {
                    UnsuppressFlatPatternsInFlatConfigs(doc, logger);
                }

                logger?.Information("已更新所有多展开形式钣金件配置！");
            }
            catch (Exception ex)
            {
                logger?.Error(ex, "更新多展开形式钣金件配置错误");
            }
        }
    }
}
