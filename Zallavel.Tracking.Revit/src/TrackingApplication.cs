/*
 * Records Revit activity as one JSON file per event in a per-user inbox folder. Startup creates
 * the folder and attaches handlers for document open and close, sync with central, export,
 * document change and view activation. Each handler builds an ActivityEvent and hands it to Write.
 * Element changes go through the shared aggregator instead: they are counted per category and fed
 * to it, due results are written after each change, and everything left over is flushed at
 * shutdown. Every handler swallows its own exceptions.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Autodesk.Revit.DB.Events;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Events;
using Zallavel.Tracking.Core;
using System.Text.Json;
namespace Zallavel.Tracking.Revit;
public sealed class TrackingApplication:IExternalApplication{
 /// <summary>
 /// One aggregator serves change events from every open document; it is reached only through Add,
 /// FlushDue and FlushAll.
 /// </summary>
 readonly RevitAggregator _elements=new(10000);
 readonly string _inbox=Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),"ZALLAVEL","Tracking","inbox");
 /// <summary>
 /// Succeeded is returned even if folder creation or a subscription throws, so only some of the
 /// handlers may end up attached.
 /// </summary>
 public Autodesk.Revit.UI.Result OnStartup(UIControlledApplication application){try{Directory.CreateDirectory(_inbox);application.ControlledApplication.DocumentOpened+=OnOpened;application.ControlledApplication.DocumentClosing+=OnClosing;application.ControlledApplication.DocumentSynchronizedWithCentral+=OnSync;application.ControlledApplication.FileExported+=OnExport;application.ControlledApplication.DocumentChanged+=OnChanged;application.ViewActivated+=OnView;}catch{}return Autodesk.Revit.UI.Result.Succeeded;}
 public Autodesk.Revit.UI.Result OnShutdown(UIControlledApplication application){try{foreach(var e in _elements.FlushAll(DateTimeOffset.UtcNow.ToUnixTimeMilliseconds()))Write(e);}catch{}return Autodesk.Revit.UI.Result.Succeeded;}
 void OnOpened(object? s,DocumentOpenedEventArgs e){try{var d=e.Document;if(d==null)return;Write(new(){EventType=d.IsFamilyDocument?"REVIT_FAMILY_OPENED":"REVIT_PROJECT_OPENED",Timestamp=Now(),ApplicationName="Revit",Source="revit",Metadata={["projectName"]=d.Title,["path"]=d.PathName}});}catch{}}
 void OnClosing(object? s,DocumentClosingEventArgs e){try{var d=e.Document;if(d==null)return;Write(new(){EventType=d.IsFamilyDocument?"REVIT_FAMILY_CLOSED":"REVIT_PROJECT_CLOSED",Timestamp=Now(),ApplicationName="Revit",Source="revit",Metadata={["projectName"]=d.Title}});}catch{}}
 void OnSync(object? s,DocumentSynchronizedWithCentralEventArgs e){try{Write(new(){EventType="REVIT_SYNC_WITH_CENTRAL",Timestamp=Now(),ApplicationName="Revit",Source="revit",Metadata={["projectName"]=e.Document?.Title}});}catch{}}
 void OnExport(object? s,FileExportedEventArgs e){try{Write(new(){EventType="REVIT_EXPORT",Timestamp=Now(),ApplicationName="Revit",Source="revit",Metadata={["format"]=e.Format.ToString()}});}catch{}}
 void OnView(object? s,ViewActivatedEventArgs e){try{var v=e.CurrentActiveView;if(v==null)return;bool sheet=v is Autodesk.Revit.DB.ViewSheet;Write(new(){EventType=sheet?"REVIT_SHEET_ACTIVATED":"REVIT_VIEW_ACTIVATED",Timestamp=Now(),ApplicationName="Revit",Source="revit",Metadata={["viewType"]=v.ViewType.ToString(),["viewName"]=v.Name,["name"]=v.Name}});}catch{}}
 /// <summary>
 /// One timestamp is shared by all three change kinds and the flush check for this change
 /// notification.
 /// </summary>
 void OnChanged(object? s,DocumentChangedEventArgs e){try{long at=Now();Count(e,e.GetAddedElementIds(),"REVIT_ELEMENT_CREATED",at);Count(e,e.GetModifiedElementIds(),"REVIT_ELEMENT_MODIFIED",at);Count(e,e.GetDeletedElementIds(),"REVIT_ELEMENT_DELETED",at);foreach(var ev in _elements.FlushDue(at))Write(ev);}catch{}}
 /// <summary>
 /// Ids are grouped by category name, and unresolvable or uncategorized elements fall under
 /// "Uncategorized". For example, 3 walls and 1 door give Add("Walls",3) and Add("Doors",1).
 /// </summary>
 void Count(DocumentChangedEventArgs args,ICollection<Autodesk.Revit.DB.ElementId>ids,string type,long at){if(ids==null||ids.Count==0)return;Autodesk.Revit.DB.Document? doc=null;try{doc=args.GetDocument();}catch{}var byCat=new Dictionary<string,int>();foreach(var id in ids){string cat="Uncategorized";if(doc!=null){try{cat=doc.GetElement(id)?.Category?.Name??cat;}catch{}}byCat[cat]=byCat.TryGetValue(cat,out var n)?n+1:1;}foreach(var kv in byCat)foreach(var ev in _elements.Add(type,kv.Key,kv.Value,at))Write(ev);}
 static readonly JsonSerializerOptions JsonOptions=new(){PropertyNamingPolicy=JsonNamingPolicy.CamelCase,WriteIndented=false};
 /// <summary>
 /// The folder is recreated in case it disappeared after startup. Events sharing a ClientEventId
 /// overwrite the same file, and failed writes are dropped.
 /// </summary>
 void Write(ActivityEvent evt){try{Directory.CreateDirectory(_inbox);File.WriteAllText(Path.Combine(_inbox,evt.ClientEventId+".json"),JsonSerializer.Serialize(evt,JsonOptions));}catch{}}
 static long Now()=>DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
}
