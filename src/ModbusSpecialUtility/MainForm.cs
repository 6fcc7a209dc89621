/*
 * Declares the fields of MainForm, a Windows Forms window, and one helper that disposes its
 * component container. The fields are the menu, status, layout, grid, property-grid, tab-page and
 * context-menu controls, plus public state such as raw pointers, unsigned counters, flags and
 * table indices. The class is marked unsafe, which is what allows its void* and struct-pointer
 * fields. Because it is partial, the compiler merges these members with any other declaration of
 * MainForm in the assembly. No field has an initializer, so until assigned every control, string
 * and pointer is null, every number is 0 and every bool is false.
 */
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using System.Security.Policy;
using System.Xml.Serialization;

namespace ModbusSpecialUtility
{
	public unsafe partial class MainForm : Form
	{
		/// <summary>
		/// The ToolStripMenuItem and separator fields that follow are only declared. Nothing here
		/// creates them or ties one to a strip; an item joins a menu only when it is added to that
		/// strip's Items collection.
		/// </summary>
		private System.Windows.Forms.MenuStrip menuStrip1;
		private System.Windows.Forms.ToolStripMenuItem подключениеToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem поддержкаToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem SaveParametersToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem ResetToolStripMenuItem;
		private System.Windows.Forms.StatusStrip statusStrip1;
		/// <summary>
		/// These labels are public, as are toolStripStatusLabel3 and toolStripProgressBar1 further
		/// down, so any code holding a MainForm reference can write to them. Like all Windows Forms
		/// controls, they should be touched only on the thread that created them.
		/// </summary>
		public System.Windows.Forms.ToolStripStatusLabel toolStripStatusLabel1;
		public System.Windows.Forms.ToolStripStatusLabel toolStripStatusLabel4;
		public System.Windows.Forms.ToolStripStatusLabel toolStripStatusLabel2;
		private System.Windows.Forms.Panel panel1;
		private System.Windows.Forms.Splitter splitter1;
		private System.Windows.Forms.Panel panel2;
		/// <summary>
		/// Public rather than private, so code outside the class can read or change these items,
		/// for example their Enabled state, without going through the form.
		/// </summary>
		public System.Windows.Forms.ToolStripMenuItem подключитьToolStripMenuItem;
		public System.Windows.Forms.ToolStripMenuItem отключитьToolStripMenuItem;
		private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
		private System.Windows.Forms.ToolStripMenuItem выходToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem оПрограммеToolStripMenuItem;
		private System.Windows.Forms.ListBox listBox1;
		private System.Windows.Forms.Panel panel4;
		private System.Windows.Forms.Panel panel3;
		/// <summary>
		/// Column1 to Column5 below are DataGridViewTextBoxColumn fields, so their cells display
		/// and edit values as text.
		/// </summary>
		private System.Windows.Forms.DataGridView dataGridView1;
		private System.Windows.Forms.PropertyGrid propertyGrid1;
		private System.Windows.Forms.TextBox textBox1;
		private System.Windows.Forms.Panel panel5;
		private System.Windows.Forms.TabControl tabControl1;
		private System.Windows.Forms.TabPage TabPage_ModeDevice_1_ru;
		private System.Windows.Forms.TabPage TabPage_ModeDevice_2_ru;
		private System.Windows.Forms.SplitContainer splitContainer1;
		private System.Windows.Forms.GroupBox groupBox1;
		/// <summary>
		/// DirectoryEntry comes from System.DirectoryServices, not Windows Forms, so the project
		/// must reference that assembly for this declaration to compile. It is the only field typed
		/// from that namespace.
		/// </summary>
		private System.DirectoryServices.DirectoryEntry directoryEntry1;
		private System.Windows.Forms.GroupBox groupBox2;
		private System.Windows.Forms.TextBox textBox2;
		private System.Windows.Forms.PictureBox pictureBox1;
		private System.Windows.Forms.PictureBox pictureBox2;
		private System.Windows.Forms.TabPage TabPage_ExternalInputs_ru;
		private System.Windows.Forms.PictureBox pictureBox3;
		private System.Windows.Forms.TabPage TabPage_InputsFilter_ru;
		private System.Windows.Forms.PictureBox pictureBox4;
		private System.Windows.Forms.Panel panel6;
		private System.Windows.Forms.DataGridView dataGridView2;
		private System.Windows.Forms.MenuStrip menuStrip2;
		private System.Windows.Forms.ToolStripMenuItem файлToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem новыйToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem открытьToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem сохранитьToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem сохранитьКакToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem программаToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem скачатьКонтроллерПКToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem загрузитьПККонтроллерToolStripMenuItem;
		private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
		private System.Windows.Forms.ToolStripMenuItem подсказкаСинтаксисаToolStripMenuItem;
		private System.Windows.Forms.SplitContainer splitContainer2;
		private System.Windows.Forms.PropertyGrid propertyGrid2;
		private System.Windows.Forms.Panel panel7;
		private System.Windows.Forms.Button button1;
		/// <summary>
		/// This is written out in full because both System.Threading and System.Windows.Forms are
		/// imported and each defines a Timer, so a bare Timer would be an ambiguous reference. The
		/// Forms timer raises Tick on the UI thread through the message loop, so handlers may touch
		/// controls but block the window while they run.
		/// </summary>
		private System.Windows.Forms.Timer timer1;
		private System.Windows.Forms.ContextMenuStrip contextMenuStrip1;
		private System.Windows.Forms.ToolStripMenuItem очиститьЛогToolStripMenuItem;
		private System.Windows.Forms.SplitContainer splitContainer3;


        /// <summary>
        /// With a BackgroundWorker, DoWork runs on a thread-pool thread, while ProgressChanged and
        /// RunWorkerCompleted go back to the synchronization context that started it, which is the
        /// UI thread when it is started from the form.
        /// </summary>
        private System.ComponentModel.BackgroundWorker backgroundWorker1;


        /// <summary>
        /// The menu items from toolStripMenuItem2 through eNDToolStripMenuItem, and the arithmetic
        /// and logic items declared further down, are plain fields. Their order in these
        /// declarations says nothing about their order in any menu.
        /// </summary>
        private System.Windows.Forms.ContextMenuStrip contextMenuStripAddInstruction;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem2;
        private System.Windows.Forms.ToolStripMenuItem mOVToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem dELAYToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem jMPToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem rJMPToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem jEToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem rJEToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem jNEToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem rJNEToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem jGToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem rJGToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem jLToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem rJLToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem cALLToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem rETToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem fORToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem eNDToolStripMenuItem;

        /// <summary>
        /// These are three separate ContextMenuStrip instances. Each holds its own Items
        /// collection, so one ToolStripItem cannot sit in two of them at once: adding it to a
        /// second strip removes it from the first.
        /// </summary>
        private System.Windows.Forms.ContextMenuStrip contextMenuStripAddArg2;
        private System.Windows.Forms.ContextMenuStrip contextMenuStripAddArg1;
        private System.Windows.Forms.ContextMenuStrip contextMenuStripAddConst;
        private System.Windows.Forms.ToolStripMenuItem cONSTToolStripMenuItem;
        /// <summary>
        /// A ToolStripTextBox exposes only a string Text, so any numeric entry typed into it has to
        /// be parsed before use and can fail on empty or non-numeric input.
        /// </summary>
        private System.Windows.Forms.ToolStripTextBox toolStripTextBox1;
        private System.Windows.Forms.ToolStripTextBox toolStripTextBox2;
        private System.Windows.Forms.ToolStripMenuItem aXToolStripMenuItem1;
        private System.Windows.Forms.ToolStripMenuItem bXToolStripMenuItem1;
        private System.Windows.Forms.ToolStripMenuItem cXToolStripMenuItem1;
        private System.Windows.Forms.ToolStripMenuItem dXToolStripMenuItem1;
        private System.Windows.Forms.ToolStripMenuItem eXToolStripMenuItem1;
        private System.Windows.Forms.ToolStripMenuItem fXToolStripMenuItem1;
        private System.Windows.Forms.ToolStripMenuItem gXToolStripMenuItem1;
        private System.Windows.Forms.ToolStripMenuItem hXToolStripMenuItem1;
        private System.Windows.Forms.ToolStripMenuItem iXToolStripMenuItem1;
        private System.Windows.Forms.ToolStripMenuItem jXToolStripMenuItem1;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator4;
        private System.Windows.Forms.ToolStripMenuItem dIToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem cLToolStripMenuItem1;
        private System.Windows.Forms.ToolStripMenuItem iRToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem hRToolStripMenuItem1;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator5;
        private System.Windows.Forms.ToolStripMenuItem cONSTToolStripMenuItem1;
        private System.Windows.Forms.ToolStripTextBox toolStripTextBox3;
        private System.Windows.Forms.ToolStripTextBox toolStripTextBox4;
        private System.Windows.Forms.ToolStripMenuItem aXToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem bXToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem cXToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem dXToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem eXToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem fXToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem gXToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem hXToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem iXToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem jXToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator3;
        private System.Windows.Forms.ToolStripMenuItem cLToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem hRToolStripMenuItem;
        private System.Windows.Forms.SaveFileDialog saveFileDialog1;
        private System.Windows.Forms.OpenFileDialog openFileDialog1;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem1;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem3;
        public System.Windows.Forms.ToolStripStatusLabel toolStripStatusLabel3;
        public System.Windows.Forms.ToolStripProgressBar toolStripProgressBar1;
        private System.Windows.Forms.DataGridViewTextBoxColumn Column1;
        private System.Windows.Forms.DataGridViewTextBoxColumn Column2;
        private System.Windows.Forms.DataGridViewTextBoxColumn Column3;
        private System.Windows.Forms.DataGridViewTextBoxColumn Column4;
        private System.Windows.Forms.DataGridViewTextBoxColumn Column5;

        /// <summary>
        /// These are untyped pointers. A void* can be stored, compared and cast, but it has to be
        /// cast to a concrete pointer type before it can be dereferenced. Each one starts as null.
        /// </summary>
        public void* hScheduler;
        public void* hSpotThread;
        /// <summary>
        /// A pointer field is legal only if TQueueItem is an unmanaged type, with no
        /// reference-typed fields at any depth. The garbage collector neither tracks nor moves what
        /// it points to, so that memory has to stay valid on its own for as long as the pointer is
        /// used.
        /// </summary>
        public TQueueItem* pSpotQueueItem;
        public void* disconnectComPort;
        public string comPortStr;
        /// <summary>
        /// Until it is assigned this holds default(Color), which equals Color.Empty. IsEmpty is
        /// true and all four channels are 0, so it is not the same as Color.Black.
        /// </summary>
        public Color logColor;
        public ErrStatInfo errStat;
        public bool bTerminateSpotThread;
        /// <summary>
        /// A byte holds 0 to 255, and assigning an int to it needs an explicit cast. In an
        /// unchecked context, (byte)256 wraps to 0.
        /// </summary>
        public byte NodeID;
        /// <summary>
        /// Two separate ToolTip instances that stay null until created. A ToolTip keeps its own
        /// text per control, so the two can show different texts for the same control.
        /// </summary>
        public System.Windows.Forms.ToolTip hint;
        public System.Windows.Forms.ToolTip hintErr;
        public int y_pos;
        public int x_pos;

	    public bool bConstComma;
	    public bool bSpase;
        public bool bNoConst;
        /// <summary>
        /// Pointer arithmetic on this field steps in whole elements: programm + 2 points 2 *
        /// sizeof(ProgInstruction) bytes past programm, and programm[i] reads the i-th element with
        /// no bounds check.
        /// </summary>
        public ProgInstruction* programm;
        public string progPath;
        public int clearToolStrip;
        /// <summary>
        /// Like TQueueItem, both BxSDreg_new and ThreadContainer_new must be unmanaged types to be
        /// pointed to. Dereferencing either field while it is still null throws at run time.
        /// </summary>
        public BxSDreg_new* bxsd_registers_new;
        public ThreadContainer_new* thrCont_new;
        public bool bConnect;
        public int oldIndex;
        public RegEdit regEdit;
        public bool propertyActive;
        public bool propertyActiveSingle;
        public bool LogDisable;
        public bool bHEXprogAddr;
        //Programm emulator control
        public ushort programPointer;
        public ushort programStatus;
        //Boot parametrs
        public ushort hwMajorGlobal;
        public ushort hwMinorGlobal;
        public ushort fwMajorGlobal;
        public ushort fwMinorGlobal;
        //Status parametrs
        public ushort errCodeGlobal;

        /// <summary>
        /// The Service-menu and logging items follow the same rule as the menu fields above: they
        /// are declared here but only become visible once added to a strip.
        /// </summary>
        private System.Windows.Forms.ToolStripMenuItem сервисToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem активацияToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem конфигурацияДляТестированияToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem стартToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem стопToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem хардСтопToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem сбросToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem остановитьЛогированиеToolStripMenuItem;
        private System.Windows.Forms.SplitContainer splitContainer4;
        private System.Windows.Forms.SplitContainer splitContainer5;
        private System.Windows.Forms.TextBox textBox3;
        private System.Windows.Forms.TextBox textBox4;
        private System.Windows.Forms.ContextMenuStrip contextMenuStrip6;
        private System.Windows.Forms.ToolStripMenuItem dECToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem hEXToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator6;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem9;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem10;

        private System.Windows.Forms.ToolStripMenuItem aDDToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem sUBToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem dIVToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem mULToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem dMOVToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem dJEToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem dRJEToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem dJNEToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem dRJNEToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem dJGToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem dRJGToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem dJLToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem dRJLToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem dADDToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem dSUBToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem dDIVToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem dMULToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem eNDHToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator7;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator8;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator9;
        private System.Windows.Forms.ToolStripMenuItem aNDToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem dANDToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem oRToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem dORToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem xORToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem dXORToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem nOTToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem dNOTToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem sHRToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem dSHRToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem sHLToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem dSHLToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator10;
        /// <summary>
        /// A CheckBox keeps its own Checked state, which starts false. Reading it needs no separate
        /// bool field, though FCyclePollingEnabled below can hold a copy.
        /// </summary>
        private System.Windows.Forms.CheckBox chbxCyclicPolling;
        private System.Windows.Forms.CheckBox chbxCyclicPolling2;
        /// <summary>
        /// TabPage, PictureBox and Button resolve through the System.Windows.Forms import.
        /// System.Drawing defines none of these names, so the short form is not ambiguous here.
        /// </summary>
        private TabPage TabPage_ModeDevice_1_en;
        private PictureBox pictureBox5;
        private TabPage TabPage_ModeDevice_2_en;
        private PictureBox pictureBox6;
        private TabPage TabPage_ExternalInputs_en;
        private PictureBox pictureBox7;
        private TabPage TabPage_InputsFilter_en;
        private PictureBox pictureBox8;
        /// <summary>
        /// This SaveFileDialog is separate from saveFileDialog1, so its Filter, InitialDirectory
        /// and last FileName are kept apart from those of the other dialog.
        /// </summary>
        private Button button_save_log;
        private SaveFileDialog saveFileDialog_Log;
        /// <summary>
        /// The IContainer that DisposeComponents releases. It has no initializer, so it can still
        /// be null when disposal runs.
        /// </summary>
        private System.ComponentModel.IContainer components;

	    /// <summary>
	    /// readonly lets Device_descr be assigned only in its declaration or in a MainForm
	    /// constructor. If device_descr_type is a struct, calling a mutating method through this
	    /// field changes a temporary copy, not the stored value.
	    /// </summary>
	    public readonly device_descr_type Device_descr;
        /// <summary>
        /// Private, unlike the other state flags, so only MainForm members can read or set it. Its
        /// starting value is false.
        /// </summary>
        private bool FCyclePollingEnabled;
	    /// <summary>
	    /// Counters that start at 0. Nothing here keeps countAllReg equal to the sum of the
	    /// per-group counts; any such relation has to be kept by whatever code assigns them.
	    /// </summary>
	    public int countAllReg;
        public int countInputSignalReg;
        public int countCombinedRegisters;
        public int countControlSignalReg;
        public int countStatusReg;
        public int countControlReg;
        public int countSystemReg;
        public int countUserProgrammReg;
        public int countPIDRegs;

        //switch регистров
        public bool ShowCombinedTable;
        /// <summary>
        /// Index fields that all start at 0. No sentinel such as -1 is set, so an index that was
        /// never assigned cannot be told apart from a real index 0.
        /// </summary>
        public int IndexInputSignalTable;
        public int IndexControlSignalTable;
        public int IndexStatusTable;
        public int IndexControlTable;
        public int IndexSystemTable;
        public int IndexPIDTable;
        public int IndexCombinedTable;
        public int IndexUserProgramTable;
        public int IndexInfoTable;

        public int IndexLogTable;
        /// <summary>
        /// An int counter that starts at 0, like the index fields above.
        /// </summary>
        public int namberOfArg;

    	#region Form: Dispose

    	/// <summary>
    	/// Disposes the components container used by the form.
    	/// </summary>
    	private void DisposeComponents()

    	{

    		// components has no initializer in this class, so it may still be null. Calling
    		// Dispose through a null reference would throw NullReferenceException, so in that case
    		// the method does nothing.
    		if (components != null)

    		{

    			// IContainer extends IDisposable. The field is not cleared afterwards, so a second
    			// call to DisposeComponents calls Dispose again on the same container, and
    			// IDisposable implementations are expected to tolerate repeated calls.
    			components.Dispose();

    		}

    	}

    	#endregion
	}
}
