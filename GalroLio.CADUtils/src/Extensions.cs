/*
 * Measures an object's bounding box, inserts block references into a space, and copies a named
 * block definition in from another drawing file. The size helpers read DBObject.Bounds and return
 * sentinel values when there are no extents. The three InsertBlockReference overloads follow one
 * sequence: look up the definition, create the reference, set its layer, scale and rotation,
 * append it to the space, and register it with the transaction manager. The Database overloads
 * open and commit their own transaction, while the ObjectId overload works inside a transaction
 * the caller already has open. ImportBlocksFromDwg reads a side database and clones one block
 * table record into the destination.
 */
using System;
using System.Collections.Generic;
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
namespace GalroLio.CADUtils
{
    internal static class Extensions
    {
        /// <summary>
        /// Height of the bounding box along Y, for example 4 for extents (0,0)-(10,4). A real
        /// height cannot be negative, so -1 signals that the object has no bounds.
        /// </summary>
        public static double GetHeight(this DBObject btr)
        {
            var extents = btr.Bounds;
            if (extents == null) return -1;
            return extents.Value.MaxPoint.Y - extents.Value.MinPoint.Y;
        }
        /// <summary>
        /// Works like GetHeight but along X: extents (0,0)-(10,4) give 10, and missing bounds give
        /// -1.
        /// </summary>
        public static double GetWidth(this DBObject btr)
        {
            var extents = btr.Bounds;
            if (extents == null) return -1;
            return extents.Value.MaxPoint.X - extents.Value.MinPoint.X;
        }
        /// <summary>
        /// Midpoint of the bounding box, computed as (max + min) / 2, so extents (0,0,0)-(10,4,0)
        /// give (5,2,0). Without bounds it returns the origin, which callers cannot tell apart from
        /// an object really centred there.
        /// </summary>
        public static Point3d GetCenter(this DBObject btr)
        {
            var extents = btr.Bounds;
            if (extents == null) return Point3d.Origin;
            Point3d maxPoint = extents.Value.MaxPoint;
            Point3d minPoint = extents.Value.MinPoint;
            return (maxPoint + minPoint.GetAsVector()) / 2;
        }
        /// <summary>
        /// Inserts blockName into the current space in its own transaction and fills attribute text
        /// from attNameValues. It returns the new reference's id, or ObjectId.Null when the block
        /// is undefined or an exception occurs. In both of those cases the transaction is disposed
        /// without Commit, so nothing is kept.
        /// </summary>
        public static ObjectId InsertBlockReference(this Database db, string layer, string blockName, Point3d position, Scale3d scale, double rotateAngle, Dictionary<string, string> attNameValues)
        {
            ObjectId objId;
            try
            {
                using (Transaction trans = db.TransactionManager.StartTransaction())
                {
                    BlockTable bt = (BlockTable)trans.GetObject(db.BlockTableId, OpenMode.ForRead);
                    if (!bt.Has(blockName))
                        return ObjectId.Null;
                    ObjectId spaceId = db.CurrentSpaceId;
                    BlockTableRecord space = (BlockTableRecord)spaceId.GetObject(OpenMode.ForWrite);
                    ObjectId blkDefId = bt[blockName];
                    BlockTableRecord blkDef = (BlockTableRecord)blkDefId.GetObject(OpenMode.ForRead);
                    BlockReference blkRef = new BlockReference(position, bt[blockName]);
                    // The reference is appended to the space before its attributes are built, so
                    // it already has an owner when AppendAttribute runs.
                    objId = space.AppendEntity(blkRef);
                    blkRef.ScaleFactors = scale;
                    // A null layer puts the reference on layer "0".
                    if (layer != null)
                        blkRef.Layer = layer;
                    else
                        blkRef.Layer = "0";
                    blkRef.Rotation = rotateAngle;
                    if (blkDef.HasAttributeDefinitions)
                    {
                        foreach (ObjectId id in blkDef)
                        {
                            AttributeDefinition ad = id.GetObject(OpenMode.ForRead) as AttributeDefinition;
                            if (ad != null)
                            {
                                AttributeReference ar = new AttributeReference();
                                // BlockTransform is read after scale and rotation are set, so
                                // attributes follow the inserted reference. For example, a
                                // definition at (1,0) in a block inserted at (10,10) with scale 2
                                // and rotation 0 lands at (12,10).
                                ar.SetAttributeFromBlock(ad, blkRef.BlockTransform);
                                ar.Position = ad.Position.TransformBy(blkRef.BlockTransform);
                                ar.Rotation = ad.Rotation;
                                ar.AdjustAlignment(db);
                                // The lookup uses the upper-cased tag, so dictionary keys must be
                                // upper case: tag "Name" matches only the key "NAME". A null value
                                // clears the text, and tags with no entry keep the definition's
                                // default text.
                                if (attNameValues != null && attNameValues.ContainsKey(ad.Tag.ToUpper()))
                                {
                                    if (attNameValues[ad.Tag.ToUpper()] == null)
                                        ar.TextString = "";
                                    else
                                        ar.TextString = attNameValues[ad.Tag.ToUpper()];
                                }
                                blkRef.AttributeCollection.AppendAttribute(ar);
                                // Each attribute and the reference itself are registered with the
                                // transaction so they are committed or aborted together.
                                db.TransactionManager.AddNewlyCreatedDBObject(ar, true);
                            }
                        }
                    }
                    db.TransactionManager.AddNewlyCreatedDBObject(blkRef, true);
                    space.DowngradeOpen();
                    trans.Commit();
                    return objId;
                }
            }
            catch (Exception)
            {
                return ObjectId.Null;
            }
        }
        /// <summary>
        /// Runs in the caller's transaction: it opens objects through ObjectId.GetObject and calls
        /// AddNewlyCreatedDBObject without starting a transaction, so one must already be active.
        /// It inserts into the given space and creates no attribute references. It has no
        /// try/catch, so failures reach the caller.
        /// </summary>
        public static ObjectId InsertBlockReference(this ObjectId spaceId, string layer, string blockName, Point3d position, Scale3d scale, double rotateAngle)
        {
            Database db = spaceId.Database;
            BlockTable bt = (BlockTable)db.BlockTableId.GetObject(OpenMode.ForRead);
            if (!bt.Has(blockName))
                return ObjectId.Null;
            BlockTableRecord space = (BlockTableRecord)spaceId.GetObject(OpenMode.ForWrite);
            BlockReference blkRef = new BlockReference(position, bt[blockName]);
            blkRef.ScaleFactors = scale;
            if (layer != null)
                blkRef.Layer = layer;
            else
                blkRef.Layer = "0";
            blkRef.Rotation = rotateAngle;
            ObjectId blkDefId = bt[blockName];
            BlockTableRecord blkDef = (BlockTableRecord)blkDefId.GetObject(OpenMode.ForRead);
            if (blkDef.Annotative == AnnotativeStates.True)
            {
                db.ObjectContextManager.GetContextCollection("ACDB_ANNOTATIONSCALES");
            }
            ObjectId objId = space.AppendEntity(blkRef);
            db.TransactionManager.AddNewlyCreatedDBObject(blkRef, true);
            space.DowngradeOpen();
            return objId;
        }
        /// <summary>
        /// Same as the first overload but without attNameValues, so each attribute gets the
        /// definition's default text.
        /// </summary>
        public static ObjectId InsertBlockReference(this Database db, string layer, string blockName, Point3d position, Scale3d scale, double rotateAngle)
        {
            try
            {
                ObjectId spaceId = db.CurrentSpaceId;
                using (Transaction trans = db.TransactionManager.StartTransaction())
                {
                    BlockTable bt = (BlockTable)trans.GetObject(db.BlockTableId, OpenMode.ForRead);
                    if (!bt.Has(blockName))
                        return ObjectId.Null;
                    BlockTableRecord space = (BlockTableRecord)spaceId.GetObject(OpenMode.ForWrite);
                    ObjectId blkDefId = bt[blockName];
                    BlockTableRecord blkDef = (BlockTableRecord)blkDefId.GetObject(OpenMode.ForRead);
                    BlockReference blkRef = new BlockReference(position, bt[blockName]);
                    blkRef.ScaleFactors = scale;
                    if (layer != null)
                        blkRef.Layer = layer;
                    else
                        blkRef.Layer = "0";
                    blkRef.Rotation = rotateAngle;
                    ObjectId objId = space.AppendEntity(blkRef);
                    if (blkDef.HasAttributeDefinitions)
                    {
                        foreach (ObjectId id in blkDef)
                        {
                            AttributeDefinition ad = id.GetObject(OpenMode.ForRead) as AttributeDefinition;
                            if (ad != null)
                            {
                                AttributeReference ar = new AttributeReference();
                                ar.SetAttributeFromBlock(ad, blkRef.BlockTransform);
                                ar.Position = ad.Position.TransformBy(blkRef.BlockTransform);
                                ar.Rotation = ad.Rotation;
                                ar.AdjustAlignment(db);
                                blkRef.AttributeCollection.AppendAttribute(ar);
                                db.TransactionManager.AddNewlyCreatedDBObject(ar, true);
                            }
                        }
                    }
                    db.TransactionManager.AddNewlyCreatedDBObject(blkRef, true);
                    space.DowngradeOpen();
                    trans.Commit();
                    return objId;
                }
            }
            catch (Exception)
            {
                return ObjectId.Null;
            }
        }
        /// <summary>
        /// Copies the block definition named blockName, matched case-insensitively, from the DWG at
        /// sourceFileName into destDb. An empty name returns at once, and errors are shown in an
        /// alert dialog rather than thrown.
        /// </summary>
        public static void ImportBlocksFromDwg(this Database destDb, string sourceFileName, string blockName)
        {
            if (string.IsNullOrEmpty(blockName))
            {
                return;
            }
            // A side database with no default objects and no editor document, filled by
            // ReadDwgFile.
            Database sourceDb = new Database(false, true);
            try
            {
                sourceDb.ReadDwgFile(sourceFileName, System.IO.FileShare.Read, true, null);
                ObjectIdCollection blockIds = new ObjectIdCollection();
                TransactionManager tm = sourceDb.TransactionManager;
                using (Transaction myT = tm.StartTransaction())
                {
                    BlockTable bt = (BlockTable)tm.GetObject(sourceDb.BlockTableId, OpenMode.ForRead, false);
                    foreach (ObjectId btrId in bt)
                    {
                        BlockTableRecord btr = (BlockTableRecord)tm.GetObject(btrId, OpenMode.ForRead, false);
                        // Anonymous and layout records are skipped, and the first match ends the
                        // loop, so at most one id is cloned.
                        if (!btr.IsAnonymous && !btr.IsLayout && !string.IsNullOrEmpty(blockName)
                            && btr.Name.ToUpper() == blockName.ToUpper())
                        {
                            blockIds.Add(btrId);
                            break;
                        }
                        btr.Dispose();
                    }
                    // Copy blocks from source to destination database
                    using (IdMapping mapping = new IdMapping())
                    {
                        // Replace makes the cloned record overwrite any existing definition of the
                        // same name in destDb.
                        sourceDb.WblockCloneObjects(blockIds, destDb.BlockTableId, mapping, DuplicateRecordCloning.Replace, false);
                    }
                    bt.Dispose();
                    myT.Commit();
                }
            }
            catch (Exception ex)
            {
                Application.ShowAlertDialog("复制错误: " + ex.Message);
            }
            // Placed after the try/catch so the side database is released both on success and
            // after a reported error.
            sourceDb.Dispose();
        }
    }
}
