using System.Collections.Generic;
using AsyncClient.DataTypes.Full;
using LordaRio.UI.Controls;

namespace WELVATOR
{
	/// <summary>
	/// Which tree and list a control or a message belongs to: the opened file (Main) or a live server (Destination).
	/// The file's controls (Main, and its search tabs, numbered on from 1) are the ones at or above zero; the
	/// destination's is below. The older controls name the first two main (or OBJECT) and second.
	/// </summary>
	public enum ControlOwned
	{
		Unknown = -1,
		Main = 0,
		Destination = -2,
		main = Main,
		OBJECT = Main,
		second = Destination
	}

	/// <summary>
	/// Opens or closes a panel of one of the window's splitters.
	/// </summary>
	public class SplitterInfo
	{
		public int splitter_num;
		public int panel_num;
		public bool state;
	}

	/// <summary>
	/// A status bar text with its progress: Value of Range, or -1 when there is none.
	/// </summary>
	public class UGStatusInfo
	{
		public StatusMessagePriority Priority;
		public int ProgressValue;
		public int ProgressRange;
		public string Text;
		public bool SaveToES;
		public ControlOwned ControlOwned;

		public UGStatusInfo(StatusMessagePriority priority, int progressValue, int progressRange, string text, bool saveToEs)
		{
			Priority = priority;
			ProgressValue = progressValue;
			ProgressRange = progressRange;
			Text = text;
			SaveToES = saveToEs;
		}
	}

	/// <summary>
	/// A status with the read speed and the rows of the running operation's report.
	/// </summary>
	public class UGStatusInfoEx : UGStatusInfo
	{
		public int ReadSpeed;
		public List<ReportRow> Report;

		public UGStatusInfoEx(StatusMessagePriority priority, string text, int progressValue, int progressRange, int readSpeed, List<ReportRow> report, bool saveToEs)
			: base(priority, progressValue, progressRange, text, saveToEs)
		{
			ReadSpeed = readSpeed;
			Report = report ?? new List<ReportRow>();
		}
	}

	/// <summary>
	/// One source folder being exported into a destination folder. A struct: a changed copy must be written back.
	/// </summary>
	public struct InjectionNodeStruct
	{
		public ControlOwned ControlOwned;
		public UGTreeNode SourceNode;
		public UGTreeNode CreatedNode;
		public UGTreeNode DestinationNode;
		public bool DragAndDrop;
		public bool RootNode;
		public bool RequestSubLayerCountAfterInjection;
		public int InjectItemCount;
		public int TotalInjectItemsCount;
		public bool InjectionEnd;
		public ObjId StandardInjectionId;
	}
}

namespace LordaRio.UI.Controls
{
	/// <summary>
	/// What the status node under the tree's root tells: still processing, nothing to recover, out of memory, the
	/// connection broke, or the opening was cancelled.
	/// </summary>
	public enum ProcessingNodeStatus
	{
		OK,
		Ndr,
		NoMoreMemory,
		ConnectionBreak,
		Canceled
	}
}

namespace WELVATOR.UGControls
{
	/// <summary>
	/// A node with its check state and item count, as the tree hands it to the list.
	/// </summary>
	public struct ObjCount
	{
		public int state;
		public AsyncClient.DataTypes.Full.ObjId obj_id;
		public long count;
		public AsyncClient.DataTypes.Full.NodeInfo NodeInfo;
	}
}
