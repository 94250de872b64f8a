/*
 * Pops up a list of formula suggestions beside a formula view: a single lazily created user
 * control hosts the WPF selection control, which reports the size it needs. ShowForm loads the
 * items, attaches the control to the view's parent and places it above the view's target node, or
 * to the view's left when there is no room above. HideForm hides it and clears the items. Hotkeys
 * go to the selection control and then pause associating through BreakAssociate.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Windows.Forms.Integration;
using WPFControls;
using System.Windows.Threading;
using Business.JsonData;

namespace GraphicsLayoutHelper.Formula
{
    public partial class AssociateForm : UserControl
    {
      
        /// <summary>
        /// Created on the first Instance() call; the constructor is private, so every caller shares
        /// this one control.
        /// </summary>
        private static AssociateForm _instance;
        FormulaView formulaView;

        //用于限制关联框操作过于频繁,
        public bool CanAssociate { get; set; }=true;
        private AssociateForm()
        {
            InitializeComponent();


            // Lets the WPF control resize this host whenever its content changes.
            formulaSelectControl1.UpdateSize += UpdateFormSize;
           
        }

        public static AssociateForm Instance(){
            if(_instance == null)
            {
                _instance = new AssociateForm();
            }
            return _instance;
        }


        
        public void UpdateFormSize(int width, int height)
        {
            
            this.Width = width;
            this.Height = height;
        }
        public void ShowForm(FormulaView _formulaView, List<Associate> datas,bool studentVerison)
        {
            int width = 0;
            int height = 0;
            formulaSelectControl1.LoadData(datas,ref width,ref height,studentVerison);
            formulaView = _formulaView;
            // Showing again reuses the existing attachment instead of adding the control twice.
            if (!formulaView.Parent.Controls.Contains(this))
            {
                formulaView.Parent.Controls.Add(this);
            }
            
          
            this.Width = Convert.ToInt32( width);
            // Example: a reported height of 30 gives 29.
            this.Height = Convert.ToInt32(height - 1) ;

            int top = formulaView.Top - this.Height;
   
            // Example: a view with Top 20 and height 29 gives top -9, so the popup goes to the
            // left. A top of exactly 0 also goes left.
            if(top>0)
            {
                this.Left = formulaView.TargetNode.Left;
                this.Top = top; 
            }
            else
            {
                this.Left = formulaView.Left - this.Width;
                this.Top = formulaView.Top;
            }
           
            this.Show();
            if (!this.GetTopLevel())
            {
                this.BringToFront();
            }
        }
        public void HideForm()
        {
            this.Hide();
            formulaSelectControl1.latexItems = new List<Associate>();
        }

        private int breakCount;
        public void BreakAssociate() {
            // Each call takes a newer count, so an older task sees a mismatch and leaves the flag
            // false.
            int count = System.Threading.Interlocked.Increment(ref breakCount);
            System.Threading.Tasks.Task.Run(()=>{
                // This runs on a pool thread, so the flag is cleared and restored without blocking
                // the UI thread. Only the latest pick restores it, so each pause lasts half a second.
                CanAssociate = false;
                System.Threading.Thread.Sleep(500);
                if (count == breakCount)
                    CanAssociate = true;
            });
        }
        public void OnResponseHotkey(int hotkey) {
            formulaSelectControl1.ResponseHotkey(hotkey);
            BreakAssociate();
        }
    }
}
