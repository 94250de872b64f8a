/*
 * Handles keyboard editing of the formula held by a Formula owner: moving the caret in four
 * directions, backspace, line breaks, and the Enter and Tab structure edits. The caret state lives
 * in one CaretInfo object, which pairs a span of the formula text with a CaretBoxInfo naming a
 * layout box and the side of it the caret is on. setCaretBoxInfo keeps placeholder focus in step
 * with that state. An edit rewrites the formula string through FormulaDeleteCore or a box helper,
 * sets a new caret span, then hands the string to the owner to parse and render again.
 * RunActionWithUndo wraps an edit so that a changed formula registers undo and redo steps, and
 * these restore caret snapshots taken before and after the edit.
 */
using MindMath.Boxes;
using MindMath.Controls;
using MindMathControl;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;

namespace MindMath.Core
{

	public class NewMathKeyboardHandler
	{
		/// <summary>
		/// Current caret state. LoadCaretInfo replaces the whole object during undo and redo, so
		/// callers read it through the CaretBoxInfo, CaretSource and CaretAtSourceLeft properties
		/// rather than holding on to the object.
		/// </summary>
		internal CaretInfo CaretInfo;
		public List<Rect> compositionBounds = new List<Rect>();
		protected bool isSetup = false;
		protected bool systemCaret = false;
		protected bool hasImeComposition = false;
		protected bool isActive = false;
		protected int languageCodeId;
		protected HwndSource source;
		protected HwndSourceHook sourceHook;
		protected MouseButtonEventHandler mouseDownEventHandler;
		public CaretBoxInfo CaretBoxInfo => CaretInfo.CaretBoxInfo;
		public SourceSpan CaretSource => CaretInfo.CaretSource;
		public bool CaretAtSourceLeft => CaretInfo.AtSourceLeft;
		/// <summary>
		/// Caret box recorded around a backspace step. Backward sets it to the caret's new place
		/// when it steps left instead of deleting. DeleteFormulaBox and ClearCaretInfo set it back
		/// to null.
		/// </summary>
		internal CaretBoxInfo PreDeleteInfo { get; private set; }
		internal Formula Owner { get; }
		public NewMathKeyboardHandler(Formula owner)
		{
			Owner = owner;
			CaretInfo = new CaretInfo();
		}
		/// <summary>
		/// Used when the formula text is about to be rebuilt and the current boxes will be thrown
		/// away. Only the text position is kept, and the box info is cleared until a new layout
		/// exists.
		/// </summary>
		public void UpdateCaretSourceAndClearBoxInfo(SourceSpan sourceSpan)
		{
			CaretInfo.CaretSource = sourceSpan;
			setCaretBoxInfo(null);
		}
		public void UpdateCaretInfo(SourceSpan sourceSpan, CaretBoxInfo caretBoxInfo)
		{
			CaretInfo.CaretSource = sourceSpan;
			setCaretBoxInfo(caretBoxInfo);
		}
		public void UpdateCaretBoxInfo(CaretBoxInfo caretBoxInfo)
		{
			setCaretBoxInfo(caretBoxInfo);
		}
		/// <summary>
		/// The old caret box, if it is a PlaceHolderBox, loses Focus before the new one gains it,
		/// so the placeholder under the caret is the one that shows focus. Passing null clears
		/// focus and leaves no caret box.
		/// </summary>
		private void setCaretBoxInfo(CaretBoxInfo caretBoxInfo)
		{
			if (this.CaretBoxInfo != null)
			{
				Box box = this.CaretBoxInfo.Box;
				if (box is PlaceHolderBox placeHolderBox)
				{
					placeHolderBox.Focus = false;
				}
			}
			CaretInfo.CaretBoxInfo = caretBoxInfo;
			// After the assignment above, this.CaretBoxInfo is the caretBoxInfo argument, so
			// testing either one gives the same result.
			if (this.CaretBoxInfo != null)
			{
				Box newBox = caretBoxInfo.Box;
				if (newBox is PlaceHolderBox newPlaceHolderBox)
				{
					newPlaceHolderBox.Focus = true;
				}
			}
		}
		/// <summary>
		/// Decides whether a line break is allowed at the caret. If the caret box cannot break, the
		/// check climbs to the parent, but only when the caret also sits on the parent's outer
		/// edge. On the left, both spans must start at the same index. On the right, both must end
		/// at the same index and the baselines must match to three decimals, so a raised or lowered
		/// script that ends with its parent does not pass the check on to it. The climb stops at a
		/// parent that is null or has no source.
		/// </summary>
		private bool GetBreakLineEnableAtCaret(CaretBoxInfo caretBoxInfo)
		{
			if (this.CaretBoxInfo != null)
			{
				Box box = caretBoxInfo.Box;
				bool result = box.CanBreakLine();
				Box parent = box.Parent;
				if (!result && parent != null && parent.Source != null)
				{
					Box outerBox = null;
					if (caretBoxInfo.CaretAtLeft)
					{
						if (box.Source.Start == parent.Source.Start)
						{
							outerBox = parent;
						}
					}
					else if (box.Source.End == parent.Source.End && Math.Round(box.BaseLine, 3) == Math.Round(parent.BaseLine, 3))
					{
						outerBox = parent;
					}
					// Recursing with a new CaretBoxInfo on the parent keeps the caret side and
					// repeats the edge test one level up.
					if (outerBox != null)
					{
						CaretBoxInfo outerCaretBoxInfo = new CaretBoxInfo(outerBox, caretBoxInfo.CaretAtLeft);
						result = GetBreakLineEnableAtCaret(outerCaretBoxInfo);
					}
				}
				return result;
			}
			return false;
		}
		/// <summary>
		/// Unlike UpdateCaretBoxInfo, this also moves the caret source to an empty span at the
		/// box's edge. For example, a box spanning 4..7 with the caret on its right gives span (7,
		/// 0). AtSourceLeft is cleared even when null is passed.
		/// </summary>
		public void UpdateCaretBoxInfoAndRefreshSource(CaretBoxInfo caretBoxInfo)
		{
			setCaretBoxInfo(caretBoxInfo);
			if (caretBoxInfo != null)
			{
				SourceSpan source = this.CaretBoxInfo.Box.Source;
				int index = caretBoxInfo.CaretAtLeft ? source.Start : source.End;
				CaretInfo.CaretSource = new SourceSpan(source.Source, index, 0);
			}
			CaretInfo.AtSourceLeft = false;
		}
		public void ClearCaretInfo()
		{
			CaretInfo.CaretSource = null;
			setCaretBoxInfo(null);
			PreDeleteInfo = null;
		}
		/// <summary>
		/// needRefreshCaretSource decides whether the caret text span also snaps to the edge of the
		/// new box or is left as it is.
		/// </summary>
		public void UpdatePreDeleteInfo(CaretBoxInfo caretBoxInfo, bool needRefreshCaretSource = false)
		{
			PreDeleteInfo = caretBoxInfo;
			if (!needRefreshCaretSource)
			{
				UpdateCaretBoxInfo(caretBoxInfo);
			}
			else
			{
				UpdateCaretBoxInfoAndRefreshSource(caretBoxInfo);
			}
		}
		public void UpdateCaretIndexAtSelectionStart(int index)
		{
			CaretInfo.CaretIndexAtSelectionStart = index;
		}
		public void UpdateCaretPointAtSelectionStart(Point point)
		{
			CaretInfo.CaretPointAtSelectionStart = new Point(point.X, point.Y);
		}
		/// <summary>
		/// Restores a caret snapshot during undo or redo. It returns early in three cases: the
		/// snapshot is null, neither the snapshot nor the current caret has a source, or both
		/// sources carry equal text. So a snapshot is applied only when its formula text differs
		/// from the current one. The snapshot is cloned, so later caret edits cannot change the
		/// stored undo state. Placeholder focus is moved by hand here because CaretInfo is swapped
		/// directly instead of going through setCaretBoxInfo.
		/// </summary>
		internal void LoadCaretInfo(CaretInfo caretInfo)
		{
			if (caretInfo == null || (caretInfo.CaretSource == null && CaretInfo.CaretSource == null) || (caretInfo.CaretSource != null && CaretInfo.CaretSource != null && caretInfo.CaretSource.Source.Equals(CaretInfo.CaretSource.Source)))
			{
				return;
			}
			CaretInfo copiedCaretInfo = CopyCaretInfo(caretInfo);
			if (this.CaretBoxInfo != null)
			{
				Box box = this.CaretBoxInfo.Box;
				if (box is PlaceHolderBox placeHolderBox)
				{
					placeHolderBox.Focus = false;
				}
			}
			CaretInfo = copiedCaretInfo;
			if (this.CaretBoxInfo != null)
			{
				Box newBox = this.CaretBoxInfo.Box;
				if (newBox is PlaceHolderBox newPlaceHolderBox)
				{
					newPlaceHolderBox.Focus = true;
				}
			}
			// The owner rebuilds itself from the restored caret. If the owner was active when the
			// snapshot was taken, it is activated again.
			Owner.UpdateWithCaretInfo(copiedCaretInfo);
			if (CaretInfo.FormulaActived)
			{
				Owner.Active(true, true);
			}
		}
		/// <summary>
		/// Backspace. It returns true only when there is nothing left to delete: there is no box
		/// before the caret, or there is no caret box and no root box. With a selection, the
		/// selection is deleted. Otherwise GetDeleteBox picks a candidate, which is deleted only if
		/// the caret really touches it. If it does not, the caret just steps left. The whole step
		/// runs as one undo step at formula level, not editor level.
		/// </summary>
		public bool Backward()
		{
			bool EndOfFormula = false;
			RunActionWithUndo(delegate
			{
				try
				{
					if (Owner.CurrentSelectedBoxes.Count > 0)
					{
						DeleteSelection();
					}
					else if (CaretBoxInfo != null)
					{
						Box deleteBox = GetDeleteBox();
						if (deleteBox != null)
						{
							// A placeholder level with the caret is always deleted. Any other box
							// is kept as the target only if the caret sits on its left or right
							// edge.
							if (!(deleteBox is PlaceHolderBox) || !this.CaretBoxInfo.IsCaretAtYPostion(deleteBox))
							{
								if (!this.CaretBoxInfo.IsCaretAtSamePostion(new CaretBoxInfo(deleteBox, false)) && !this.CaretBoxInfo.IsCaretAtSamePostion(new CaretBoxInfo(deleteBox, true)))
								{
									deleteBox = null;
								}
								else
								{
									// When the caret sits at the right edge of the box's last
									// inner stop, that inner box is deleted instead. For example,
									// backspace after a fraction removes the last piece of its
									// content rather than the whole fraction.
									Box lastCaretBoxInBox = GetLastCaretBoxInBox(deleteBox, 0.0);
									if (lastCaretBoxInBox != null && this.CaretBoxInfo.IsCaretAtSamePostion(new CaretBoxInfo(lastCaretBoxInBox, false)))
									{
										deleteBox = lastCaretBoxInBox;
									}
								}
							}
							if (deleteBox != null)
							{
								DeleteFormulaBox(deleteBox);
							}
							else
							{
								// The caret does not touch the candidate, so it moves left without
								// deleting. PreDeleteInfo then records where it landed, so the
								// next backspace starts from there.
								PreDeleteInfo = null;
								Leftward();
								if (this.CaretBoxInfo != null && this.CaretBoxInfo.Box != null)
								{
									PreDeleteInfo = this.CaretBoxInfo;
								}
							}
						}
						else
						{
							EndOfFormula = true;
						}
					}
					else if (Owner.GetRootBox() == null)
					{
						EndOfFormula = true;
					}
				}
				catch (Exception ex)
				{
					Infrastucture.Logger.LogException("删除出错：", ex);
				}
			}, false);
			return EndOfFormula;
		}
		/// <summary>
		/// A single selected box goes through structure-aware deletion. Otherwise a non-empty caret
		/// span is cut from the text. The selection list is reset afterwards even when nothing was
		/// deleted. When this is called from inside Backward, RunActionWithUndo sees an open
		/// transaction and does not start a second one.
		/// </summary>
		public void DeleteSelection()
		{
			RunActionWithUndo(delegate
			{
				try
				{
					if (Owner.CurrentSelectedBoxes.Count == 1)
					{
						Box deleteBox = Owner.CurrentSelectedBoxes[0];
						DeleteFormulaBox(deleteBox);
					}
					else if (CaretSource != null && CaretSource.Length > 0)
					{
						try
						{
							DeleteByCaretSource();
						}
						catch (Exception)
						{
							throw;
						}
					}
					Owner.CurrentSelectedBoxes = new List<Box>();
				}
				catch (Exception ex)
				{
					Infrastucture.Logger.LogException("删除出错：", ex);
				}
			});
		}
		/// <summary>
		/// FormulaDeleteCore returns the formula text without the caret span, along with the caret
		/// span that should follow the cut. The box info is cleared because the old boxes are
		/// discarded once UpdateFormula parses the new text. needRender is passed through to
		/// UpdateFormula.
		/// </summary>
		public void DeleteByCaretSource(bool needRender = false)
		{
			try
			{
				if (CaretSource != null && CaretSource.Length > 0)
				{
					SourceSpan outSourceSpan = null;
					string formula = FormulaDeleteCore.FormulaAfterDeleteSource(Owner, CaretSource, ref outSourceSpan);
					UpdateCaretSourceAndClearBoxInfo(outSourceSpan);
					Owner.UpdateFormula(formula, needRender);
				}
			}
			catch (Exception)
			{
				throw;
			}
		}
		/// <summary>
		/// First removes any selected span. Then, if a break is allowed at the caret, it takes the
		/// text to the right of the caret, cuts it from this formula and passes it to the owner's
		/// NewLineWithLatex, which receives it even when empty. It returns whether the break was
		/// allowed, and false if an exception was logged.
		/// </summary>
		public bool BreakLine()
		{
			bool breakLineEnable = false;
			RunActionWithUndo(delegate
			{
				try
				{
					if (CaretSource != null && CaretSource.Length > 0)
					{
						try
						{
							DeleteByCaretSource();
						}
						catch (Exception)
						{
							throw;
						}
					}
					breakLineEnable = GetBreakLineEnableAtCaret(this.CaretBoxInfo);
					if (breakLineEnable)
					{
						SourceSpan rightBoxsSourceForCaret = Owner.GetRightBoxsSourceForCaret();
						if (rightBoxsSourceForCaret != null)
						{
							string rightText = rightBoxsSourceForCaret.ToString();
							if (!string.IsNullOrEmpty(rightText))
							{
								// The right-hand span becomes the caret span so that
								// DeleteByCaretSource cuts exactly that text.
								UpdateCaretSourceAndClearBoxInfo(rightBoxsSourceForCaret);
								DeleteByCaretSource();
							}
							Owner.NewLineWithLatex(rightText);
						}
					}
				}
				catch (Exception ex)
				{
					breakLineEnable = false;
					Infrastucture.Logger.LogException("换行出错：", ex);
				}
			}, false);
			return breakLineEnable;
		}
		/// <summary>
		/// Undo snapshot. It stores whether the owner is active so that LoadCaretInfo can
		/// reactivate it, then returns a clone so later caret changes do not touch the snapshot.
		/// </summary>
		private CaretInfo CopyCaretInfo()
		{
			CaretInfo.FormulaActived = Owner.GetActiveState();
			return CaretInfo.Clone();
		}
		private CaretInfo CopyCaretInfo(CaretInfo caretInfo)
		{
			return caretInfo.Clone();
		}
		/// <summary>
		/// Runs an edit as one undoable step. Only the outermost call opens and closes a
		/// transaction, checked through isInTransection, so nested edits merge into one step. The
		/// caret and formula text are captured first. If the formula text differs afterwards, an
		/// undo/redo pair is registered that reloads the caret from before or after the edit.
		/// needEditorUndo picks the editor-level transaction over the undo manager's own. Without
		/// an owner or undo manager, the action runs with no wrapper and its exceptions propagate
		/// to the caller.
		/// </summary>
		public void RunActionWithUndo(Action action, bool needEditorUndo = false)
		{
			if (Owner != null && Owner.UndoMG != null)
			{
				bool startTransaction = !Owner.UndoMG.isInTransection;
				try
				{
					CaretInfo originCaretInfo = CopyCaretInfo();
					// When OrignalFormulaStr is set, it replaces FormulaString as the baseline
					// that the post-edit text is compared against.
					string originFormula = Owner.FormulaString.Clone() as string;
					if (Owner.OrignalFormulaStr != null)
					{
						originFormula = Owner.OrignalFormulaStr.Clone() as string;
					}
					if (startTransaction)
					{
						if (needEditorUndo)
						{
							Owner.BeginEditorUndoTransection();
						}
						else
						{
							Owner.UndoMG.beginTransaction();
						}
					}
					// Exceptions from the action are logged here, so the transaction below is
					// still closed and undo state stays balanced.
					try
					{
						action();
						if (!originFormula.Equals(Owner.FormulaString))
						{
							// The post-edit snapshot must be taken after the action, since the
							// redo delegate reloads it. The pre-edit one was taken before the
							// transaction began.
							CaretInfo currentCaretInfo = CopyCaretInfo();
							Owner.UndoMG.RunAndRegisterUndoAction(delegate
							{
								LoadCaretInfo(currentCaretInfo);
							}, delegate
							{
								LoadCaretInfo(originCaretInfo);
							});
						}
					}
					catch (Exception ex)
					{
						Infrastucture.Logger.LogException("出现未知错误", ex);
					}
					if (startTransaction)
					{
						if (needEditorUndo)
						{
							Owner.EndEditorUndoTransection();
						}
						else
						{
							Owner.UndoMG.endTransaction();
						}
					}
				}
				catch (Exception ex2)
				{
					// If capturing the snapshot or opening the transaction throws, the transaction
					// is still ended, so it is not left open.
					if (startTransaction)
					{
						if (needEditorUndo)
						{
							Owner.EndEditorUndoTransection();
						}
						else
						{
							Owner.UndoMG.endTransaction();
						}
					}
					Infrastucture.Logger.LogException("出现未知错误", ex2);
				}
			}
			else
			{
				action();
			}
		}
		/// <summary>
		/// Handles Enter, trying three edits in order. A bracket after the caret becomes a cases
		/// block. Inside a matrix, a new row is inserted. Inside a fenced box, the box is converted
		/// to a matrix. It returns true when the formula was rewritten and false when Enter is not
		/// consumed, for example when the caret box is its own content box or the caret is at the
		/// end of a content box that is not a matrix.
		/// </summary>
		public bool EnterKeyDown()
		{
			if (this.CaretBoxInfo != null && CaretSource != null)
			{
				Box caretBox = this.CaretBoxInfo.Box;
				Box bracketBox = Owner.BracketBoxAfterCaret(true);
				if (bracketBox != null)
				{
					SourceSpan caseSource = ConvertToCase(bracketBox);
					if (caseSource != null)
					{
						Owner.UpdateFormulaSafely(caseSource);
						return true;
					}
				}
				Box contentBox = this.CaretBoxInfo.Box.GetContentBox();
				if (contentBox == caretBox || (caretBox.Source.End == contentBox.Source.End && contentBox.BoxType != BoxType.Matrix))
				{
					return false;
				}
				if (contentBox is MatrixBox matrixBox)
				{
					// Only the row index reported by IsLastColumn is used here, so a row is added
					// whichever column the caret is in.
					matrixBox.IsLastColumn(this.CaretBoxInfo.Box, out int rowIndex);
					SourceSpan rowSource = matrixBox.GenerateNewFormulaByNewRow(rowIndex);
					Owner.UpdateFormulaSafely(rowSource);
					return true;
				}
				if (contentBox is FencedBox fencedBox)
				{
					SourceSpan matrixSource = fencedBox.ConvertToMatrix(CaretSource);
					if (matrixSource != null)
					{
						Owner.UpdateFormulaSafely(matrixSource);
						return true;
					}
				}
			}
			return false;
		}
		/// <summary>
		/// Replaces the bracket with a cases block that holds the text from just after the bracket
		/// up to the caret, then adds an empty row. The caret span is first passed through
		/// VerifySourceSpan and must satisfy SourceSpanComplete, otherwise null is returned.
		/// Example: prefix "y=" (2 chars) and content "x" plus the two-backslash row break (3
		/// chars) give a caret index of 2 + 13 (the length of \begin{cases}) + 3 = 18, which is the
		/// start of the new empty row.
		/// </summary>
		private SourceSpan ConvertToCase(Box box)
		{
			if (CaretSource == null || box.Source == null)
			{
				return null;
			}
			string source = CaretSource.Source;
			int caretIndex = 0;
			int start = box.Source.Start;
			int end = box.Source.End;
			int caretEnd = CaretSource.End;
			SourceSpan sourceSpan = Owner.VerifySourceSpan(new SourceSpan(source, start, caretEnd - start));
			if (!Owner.SourceSpanComplete(sourceSpan))
			{
				Infrastucture.Logger.LogError("尝试将括号变成方程组出错：" + source.Substring(0, caretEnd));
				return null;
			}
			// The checked span may differ from the one requested, so its start and end decide
			// where the prefix and suffix are cut.
			start = sourceSpan.Start;
			caretEnd = sourceSpan.End;
			string prefix = source.Substring(0, start);
			string suffix = source.Substring(caretEnd);
			string beginCases = "\\begin{cases}";
			string caseContent = "";
			// Content exists only when the caret lies beyond the bracket's end. Otherwise the
			// cases block holds just the row break.
			if (caretEnd > end)
			{
				sourceSpan = Owner.VerifySourceSpan(new SourceSpan(source, end, caretEnd - end));
				caseContent = sourceSpan.ToString();
			}
			caseContent += "\\\\";
			string endCases = "\\end{cases}";
			caretIndex += prefix.Length + beginCases.Length + caseContent.Length;
			return new SourceSpan(prefix + beginCases + caseContent + endCases + suffix, caretIndex, 0);
		}
		/// <summary>
		/// Acts only when the caret is in the last column of a matrix. The matrix produces new
		/// formula text with an extra column and the caret span that goes with it, and the formula
		/// is parsed and rendered again. In every other case it returns false so Tab can be handled
		/// elsewhere.
		/// </summary>
		public bool TabToNewColumn()
		{
			if (this.CaretBoxInfo != null)
			{
				Box contentBox = this.CaretBoxInfo.Box.GetContentBox();
				if (contentBox == this.CaretBoxInfo.Box)
				{
					return false;
				}
				if (contentBox is MatrixBox matrixBox && matrixBox.IsLastColumn(this.CaretBoxInfo.Box, out int index))
				{
					SourceSpan sourceSpan = matrixBox.GenerateNewFormulaByNewColumn(index);
					UpdateCaretSourceAndClearBoxInfo(sourceSpan);
					Owner.UpdateFormula(sourceSpan.Source, true);
					return true;
				}
			}
			return false;
		}
		/// <summary>
		/// Moves the caret to the next tab stop and rerenders. It returns false when there is no
		/// caret box or no stop is found.
		/// </summary>
		public bool TabToNextPlace()
		{
			if (this.CaretBoxInfo != null && this.CaretBoxInfo.Box != null)
			{
				CaretBoxInfo caretBoxInfo = FindNextTabCaretBoxInfo(this.CaretBoxInfo.Box);
				if (caretBoxInfo != null)
				{
					UpdateCaretBoxInfoAndRefreshSource(caretBoxInfo);
					Owner.Render();
					return true;
				}
			}
			return false;
		}
		/// <summary>
		/// Picks the tab stop in this order. First, a placeholder at the caret box's level: its
		/// left edge, or the first stop inside it if it does not accept the caret. Next, if the
		/// content box accepts the caret: Type and Stack boxes repeat the search one level out;
		/// other boxes give a child placeholder, or failing that the content box's right edge.
		/// Last, the search repeats from the content box outward. The placeholder lookups always
		/// start from the caret box itself, and null is returned once the content box is the caret
		/// box.
		/// </summary>
		private CaretBoxInfo FindNextTabCaretBoxInfo(Box box)
		{
			if (box == null)
			{
				return null;
			}
			Box contentBox = box.GetContentBox();
			if (contentBox == this.CaretBoxInfo.Box)
			{
				return null;
			}
			Box placeHolder = this.CaretBoxInfo.Box.FindPlaceHolderInSameLevel(this.CaretBoxInfo.Box);
			CaretBoxInfo result = null;
			if (placeHolder != null)
			{
				if (placeHolder.AcceptCaret)
				{
					result = new CaretBoxInfo(placeHolder, true);
				}
				else
				{
					result = GetNextLevelRightBox(0, placeHolder);
				}
			}
			else if (contentBox.AcceptCaret)
			{
				if (contentBox.BoxType == BoxType.Type || contentBox.BoxType == BoxType.Stack)
				{
					return FindNextTabCaretBoxInfo(contentBox);
				}
				placeHolder = contentBox.FindChildPlaceHolder(this.CaretBoxInfo.Box);
				if (placeHolder != null)
				{
					result = new CaretBoxInfo(placeHolder, true);
				}
				else
				{
					result = new CaretBoxInfo(contentBox, false);
				}
			}
			else
			{
				result = FindNextTabCaretBoxInfo(contentBox);
			}
			return result;
		}
		/// <summary>
		/// Chooses the box that backspace would remove. For a root-level box with the caret on its
		/// right, it takes the nearest stop to the left. A placeholder under the caret is taken
		/// itself. With the caret on the left and earlier siblings, it scans left for the nearest
		/// sibling that accepts the caret, going down to that sibling's last inner stop when it has
		/// children. Every other case uses the general leftward search. It returns null when
		/// nothing lies to the left.
		/// </summary>
		private Box GetDeleteBox()
		{
			Box deleteBox = null;
			Box box = this.CaretBoxInfo.Box;
			// The index is -1 for a root box. It is only read in the branch that requires index >
			// 0.
			int index = box.Parent != null ? box.Parent.Children.IndexOf(box) : -1;
			if (box.Parent == null)
			{
				if (!this.CaretBoxInfo.CaretAtLeft)
				{
					CaretBoxInfo leftBox = GetLeftBox(box, false, true, false);
					if (leftBox != null)
					{
						deleteBox = leftBox.Box;
					}
				}
			}
			else if (this.CaretBoxInfo.Box is PlaceHolderBox)
			{
				deleteBox = this.CaretBoxInfo.Box;
			}
			else if (this.CaretBoxInfo.CaretAtLeft && index > 0)
			{
				for (int i = index - 1; i >= 0; i--)
				{
					Box previousBox = box.Parent.Children[i];
					if (!previousBox.AcceptCaret)
					{
						continue;
					}
					if (!(previousBox is PlaceHolderBox) && previousBox.Children.Count > 0)
					{
						CaretBoxInfo nextLevelLeftBox = GetNextLevelLeftBox(previousBox.Children.Count, previousBox, false);
						if (nextLevelLeftBox != null)
						{
							previousBox = nextLevelLeftBox.Box;
						}
					}
					deleteBox = previousBox;
					break;
				}
			}
			else
			{
				CaretBoxInfo leftBox = GetLeftBox(box, false, true, false);
				if (leftBox != null)
				{
					deleteBox = leftBox.Box;
				}
			}
			return deleteBox;
		}
		/// <summary>
		/// Removes one box from the formula text. If removing it would empty its structure (see
		/// isStructDeleted) and the box is not the content box itself, the content box's type picks
		/// a FormulaDeleteCore routine that rewrites the whole structure. Otherwise the box alone
		/// is cut out. A new caret span is applied when the routine returns one. A matrix deletion
		/// can set needUpdate to false, which skips parsing again.
		/// </summary>
		public void DeleteFormulaBox(Box deleteBox)
		{
			bool needUpdate = true;
			Formula owner = Owner;
			SourceSpan outSourceSpan = null;
			PreDeleteInfo = null;
			Box contentBox = deleteBox.GetContentBox();
			BoxType boxType = contentBox.BoxType;
			// The default is the full current formula text. Cases that rewrite nothing, such as
			// VerticalCentered or a deleteBox with no parent, therefore pass the unchanged text to
			// UpdateFormula.
			string source = deleteBox.Source.Source;
			if (isStructDeleted(deleteBox, contentBox) && deleteBox != contentBox)
			{
				if (deleteBox.Parent != null)
				{
					switch (boxType)
					{
					case BoxType.VerticalCentered:
						break;
					case BoxType.BigOperator:
						source = FormulaDeleteCore.FormulaAfterDeleteBigOpBox(owner, contentBox, deleteBox, ref outSourceSpan);
						break;
					case BoxType.Char:
					case BoxType.Symbol:
					case BoxType.Stack:
					case BoxType.Type:
						source = FormulaDeleteCore.FormulaAfterDeleteNormalBox(owner, deleteBox, ref outSourceSpan);
						break;
					case BoxType.Accent:
					case BoxType.OverBar:
					case BoxType.UnderLine:
					case BoxType.Vector:
						source = FormulaDeleteCore.FormulaAfterDeleteAccentBox(owner, contentBox, deleteBox, ref outSourceSpan);
						break;
					case BoxType.Fraction:
						source = FormulaDeleteCore.FormulaAfterDeleteFracBox(owner, contentBox, deleteBox, ref outSourceSpan);
						break;
					case BoxType.Fenced:
						source = FormulaDeleteCore.FormulaAfterDeleteFencedBox(owner, contentBox, deleteBox, ref outSourceSpan);
						break;
					case BoxType.Radical:
						source = FormulaDeleteCore.FormulaAfterDeleteRadicalBox(owner, contentBox, deleteBox, ref outSourceSpan);
						break;
					case BoxType.Scripts:
						source = FormulaDeleteCore.FormulaAfterDeleteScriptBox(owner, deleteBox, ref outSourceSpan);
						break;
					case BoxType.Matrix:
						source = FormulaDeleteCore.FormulaAfterDeleteMatrixBox(owner, contentBox, deleteBox, ref outSourceSpan, out needUpdate);
						break;
					}
				}
			}
			else
			{
				source = FormulaDeleteCore.FormulaAfterDeleteNormalBox(owner, deleteBox, ref outSourceSpan);
			}
			if (outSourceSpan != null)
			{
				UpdateCaretSourceAndClearBoxInfo(outSourceSpan);
			}
			if (needUpdate)
			{
				Owner.UpdateFormula(source, true);
			}
		}
		/// <summary>
		/// Returns true when deleteBox is the only meaningful member of its parent. A placeholder
		/// counts as one. Otherwise the parent's children are counted, deleteBox included, with
		/// Space, Strut and Arrow boxes skipped. For example, [Char, Space, Char] gives 2 and
		/// returns false, while [Char, Space] gives 1 and returns true. A delimiter of a fenced
		/// parent always counts as 1. It returns false for null, and for a root box that is not a
		/// placeholder, since its count stays 0.
		/// </summary>
		private bool isStructDeleted(Box deleteBox, Box contentBox)
		{
			int count = 0;
			if (deleteBox == null)
			{
				return false;
			}
			if (deleteBox is PlaceHolderBox)
			{
				count = 1;
			}
			else if (deleteBox.Parent != null)
			{
				if (deleteBox.Parent != null)
				{
					foreach (Box child in deleteBox.Parent.Children)
					{
						if (child.BoxType != BoxType.Space && child.BoxType != BoxType.Strut && child.BoxType != BoxType.Arrow)
						{
							count++;
						}
					}
				}
				if (contentBox != null && deleteBox.Parent == contentBox && contentBox is FencedBox fencedBox && fencedBox.IsDelimeterBox(deleteBox))
				{
					count = 1;
				}
			}
			return count == 1;
		}
		/// <summary>
		/// Moves the caret one stop left. It returns true when the caret cannot move further: the
		/// nearest caret-accepting ancestor is the caret box itself, or its left edge is where the
		/// caret already is. It returns false when the caret moved or when there is no caret. When
		/// no stop exists to the left, the caret goes to the left edge of the nearest ancestor that
		/// accepts it. With Shift held, children are not entered and the target is snapped to a
		/// selectable box.
		/// </summary>
		internal bool Leftward(bool isShiftKeyDown = false)
		{
			if (this.CaretBoxInfo != null)
			{
				CaretBoxInfo leftBox = GetLeftBox(this.CaretBoxInfo.Box, updateCaretPosition: true, !isShiftKeyDown, isShiftKeyDown);
				if (leftBox != null)
				{
					VerifyTargetBoxInfoAfterCaretMove(leftBox, Direction.Left, isShiftKeyDown);
					UpdateCaretBoxInfoAndRefreshSource(leftBox);
					Owner.Render();
				}
				else
				{
					leftBox = this.CaretBoxInfo;
					Box box = this.CaretBoxInfo.Box;
					for (Box parent = box.Parent; parent != null; parent = parent.Parent)
					{
						if (parent.AcceptCaret)
						{
							box = parent;
							break;
						}
					}
					if (box != this.CaretBoxInfo.Box)
					{
						leftBox = new CaretBoxInfo(box, true);
						if (!this.CaretBoxInfo.IsCaretAtSamePostion(leftBox))
						{
							VerifyTargetBoxInfoAfterCaretMove(leftBox, Direction.Left, isShiftKeyDown);
							UpdateCaretBoxInfoAndRefreshSource(leftBox);
							Owner.Render();
						}
						else
						{
							return true;
						}
					}
					else
					{
						return true;
					}
				}
			}
			return false;
		}
		/// <summary>
		/// With Shift held, this snaps the target onto the owner's selectable end box for the
		/// target's text index, so the selection grows by whole boxes. A Left move puts the caret
		/// on that box's left edge, a Right move on its right edge, and Up or Down only swap the
		/// box. It changes the given caretBoxInfo in place. It does nothing without Shift, when no
		/// selection start box exists at that index, or when the end box is already the target.
		/// </summary>
		private void VerifyTargetBoxInfoAfterCaretMove(CaretBoxInfo caretBoxInfo, Direction moveDirection, bool isShiftDown)
		{
			if (isShiftDown && caretBoxInfo != null)
			{
				Box box = caretBoxInfo.Box;
				SourceSpan source = caretBoxInfo.Box.Source;
				int index = caretBoxInfo.CaretAtLeft ? source.Start : source.End;
				Box selectStartBox = Owner.GetSelectStartBox(index);
				if (selectStartBox == null)
				{
					return;
				}
				Box selectEndBox = Owner.GetSelectEndBox(index);
				Owner.GetSelectableBox(ref selectStartBox, ref selectEndBox);
				if (selectEndBox == box)
				{
					return;
				}
				caretBoxInfo.Box = selectEndBox;
				switch (moveDirection)
				{
				case Direction.Up:
				case Direction.Down:
					break;
				case Direction.Left:
					caretBoxInfo.CaretAtLeft = true;
					break;
				case Direction.Right:
					caretBoxInfo.CaretAtLeft = false;
					break;
				}
			}
		}
		/// <summary>
		/// Finds the next caret stop to the left of targetBox. If the caret is at the box's left X,
		/// or the box is a placeholder, only siblings to the left are searched. Otherwise the caret
		/// is inside the box or on its right, so the search tries the last stops inside its
		/// children (when consideChild), then the box's own left edge, then the siblings to its
		/// left. If nothing is found, it repeats from the parent with consideChild false, so the
		/// climb does not go back into the box just left.
		/// </summary>
		public CaretBoxInfo GetLeftBox(Box targetBox, bool updateCaretPosition, bool consideChild = true, bool isShiftDown = false)
		{
			CaretBoxInfo caretBoxInfo = null;
			Point caretLocation = this.CaretBoxInfo.CaretLocation;
			if (targetBox.X == caretLocation.X || targetBox is PlaceHolderBox)
			{
				if (targetBox.Parent != null)
				{
					caretBoxInfo = GetSameLevelLeftBox(targetBox, isShiftDown);
				}
				else
				{
					return null;
				}
			}
			else
			{
				if (consideChild && targetBox.Children.Count > 0)
				{
					caretBoxInfo = GetNextLevelLeftBox(targetBox.Children.Count, targetBox, isShiftDown);
				}
				if (caretBoxInfo == null)
				{
					if (targetBox.AcceptCaret && !this.CaretBoxInfo.IsCaretAtSamePostion(new CaretBoxInfo(targetBox, true)))
					{
						caretBoxInfo = new CaretBoxInfo(targetBox, true);
					}
					if (caretBoxInfo == null && targetBox.Parent != null)
					{
						caretBoxInfo = GetSameLevelLeftBox(targetBox, isShiftDown);
					}
				}
			}
			if (caretBoxInfo == null && targetBox.Parent != null)
			{
				Box parent = targetBox.Parent;
				caretBoxInfo = GetLeftBox(parent, updateCaretPosition: true, consideChild: false, isShiftDown);
			}
			return caretBoxInfo;
		}
		/// <summary>
		/// Scans targetBox's children from index-1 down to 0. The first child that accepts the
		/// caret and whose right edge is not the current caret position becomes the target, caret
		/// on its right. If its right edge is the caret position, then without Shift the search
		/// goes into its children, and if nothing is found there it moves on to earlier siblings.
		/// With Shift, its left edge is taken. Without Shift, children that do not accept the caret
		/// are searched inside as well. It returns null when no stop exists.
		/// </summary>
		private CaretBoxInfo GetNextLevelLeftBox(int index, Box targetBox, bool isShiftDown)
		{
			Box box = null;
			bool caretAtLeft = false;
			for (int i = index - 1; i >= 0; i--)
			{
				Box child = targetBox.Children[i];
				if (child.AcceptCaret)
				{
					if (!this.CaretBoxInfo.IsCaretAtSamePostion(new CaretBoxInfo(child, false)))
					{
						box = child;
						caretAtLeft = false;
						break;
					}
					if (!isShiftDown && box == null && child.Children.Count >= 1)
					{
						CaretBoxInfo nextLevelLeftBox = GetNextLevelLeftBox(child.Children.Count, child, isShiftDown);
						if (nextLevelLeftBox != null)
						{
							return nextLevelLeftBox;
						}
					}
					else
					{
						box = child;
						caretAtLeft = true;
						break;
					}
				}
				if (!isShiftDown && box == null && child.Children.Count >= 1)
				{
					CaretBoxInfo childLeftBox = GetNextLevelLeftBox(child.Children.Count, child, isShiftDown);
					if (childLeftBox != null)
					{
						return childLeftBox;
					}
				}
			}
			if (box != null)
			{
				return new CaretBoxInfo(box, caretAtLeft);
			}
			return null;
		}
		/// <summary>
		/// Searches only the siblings before targetBox. It returns null for the first child or a
		/// root box.
		/// </summary>
		internal CaretBoxInfo GetSameLevelLeftBox(Box targetBox, bool isShiftDown)
		{
			Box parent = targetBox.Parent;
			if (parent == null)
			{
				return null;
			}
			int index = parent.Children.IndexOf(targetBox);
			if (index > 0)
			{
				return GetNextLevelLeftBox(index, parent, isShiftDown);
			}
			return null;
		}
		/// <summary>
		/// Looks through targetBox's descendants for a StackBox, scanning from the left when
		/// caretAtLeft and from the right otherwise. From the first stack that has a row above (Up)
		/// or below (Down) the caret box's baseline, it returns a stop in that row. Other
		/// descendants are searched recursively, and the first hit wins.
		/// </summary>
		private CaretBoxInfo GetUperORUnderBoxInTargetBox(Box targetBox, bool caretAtLeft, Direction direction)
		{
			List<Box> children = targetBox.Children;
			if (children.Count == 0)
			{
				return null;
			}
			CaretBoxInfo caretBoxInfo = null;
			if (caretAtLeft)
			{
				for (int i = 0; i < children.Count; i++)
				{
					if (children[i] is StackBox)
					{
						caretBoxInfo = GetRightBoxInStackBox(children[i], direction);
						if (caretBoxInfo != null)
						{
							break;
						}
					}
					else if (children[i].Children.Count != 0)
					{
						caretBoxInfo = GetUperORUnderBoxInTargetBox(children[i], caretAtLeft, direction);
						if (caretBoxInfo != null)
						{
							break;
						}
					}
				}
			}
			else
			{
				for (int i = children.Count - 1; i >= 0; i--)
				{
					if (children[i] is StackBox)
					{
						caretBoxInfo = GetLeftBoxInStackBox(children[i], direction);
						if (caretBoxInfo != null)
						{
							break;
						}
					}
					else if (children[i].Children.Count != 0)
					{
						caretBoxInfo = GetUperORUnderBoxInTargetBox(children[i], caretAtLeft, direction);
						if (caretBoxInfo != null)
						{
							break;
						}
					}
				}
			}
			return caretBoxInfo;
		}
		/// <summary>
		/// The caret side decides the scan: a caret on the left takes the first stop from the left
		/// in the row, a caret on the right the last stop.
		/// </summary>
		private CaretBoxInfo GetBoxInStackBox(StackBox stackBox, Direction direction)
		{
			CaretBoxInfo result;
			if (this.CaretBoxInfo.CaretAtLeft)
			{
				result = GetRightBoxInStackBox(stackBox, direction);
			}
			else
			{
				result = GetLeftBoxInStackBox(stackBox, direction);
			}
			return result;
		}
		/// <summary>
		/// Returns the first caret-accepting box in left-to-right depth-first order, with the caret
		/// on its left edge. targetBox itself is tried first.
		/// </summary>
		private CaretBoxInfo GetRightAcceptCaretBox(Box targetBox)
		{
			if (targetBox.AcceptCaret)
			{
				return new CaretBoxInfo(targetBox, true);
			}
			if (targetBox.Children.Count != 0)
			{
				for (int i = 0; i < targetBox.Children.Count; i++)
				{
					Box box = targetBox.Children[i];
					if (box.AcceptCaret)
					{
						return new CaretBoxInfo(targetBox.Children[i], true);
					}
					if (box.Children.Count != 0)
					{
						CaretBoxInfo leftAcceptCaretBox = GetRightAcceptCaretBox(box);
						if (leftAcceptCaretBox != null)
						{
							return leftAcceptCaretBox;
						}
					}
				}
			}
			return null;
		}
		/// <summary>
		/// Scans the stack's rows in order. For Up, a row qualifies if its baseline is smaller than
		/// the caret box's, which in WPF coordinates means higher on screen. For Down, its baseline
		/// must be larger. Equal baselines never qualify. The first qualifying row that holds a
		/// stop decides the result.
		/// </summary>
		private CaretBoxInfo GetRightBoxInStackBox(Box stackBox, Direction direction)
		{
			if (stackBox.Children.Count == 0)
			{
				return null;
			}
			List<Box> children = stackBox.Children;
			CaretBoxInfo caretBoxInfo = null;
			for (int i = 0; i < children.Count; i++)
			{
				if (direction == Direction.Up)
				{
					if (!(children[i].BaseLine < this.CaretBoxInfo.Box.BaseLine))
					{
						continue;
					}
					caretBoxInfo = GetRightAcceptCaretBox(children[i]);
					if (caretBoxInfo != null)
					{
						break;
					}
				}
				else if (children[i].BaseLine > this.CaretBoxInfo.Box.BaseLine)
				{
					caretBoxInfo = GetRightAcceptCaretBox(children[i]);
					if (caretBoxInfo != null)
					{
						break;
					}
				}
			}
			return caretBoxInfo;
		}
		/// <summary>
		/// Mirror of GetRightAcceptCaretBox. It returns the last caret-accepting box in
		/// right-to-left depth-first order, with the caret on its right edge.
		/// </summary>
		private CaretBoxInfo GetLeftAcceptCaretBox(Box targetBox)
		{
			if (targetBox.AcceptCaret)
			{
				return new CaretBoxInfo(targetBox, false);
			}
			if (targetBox.Children.Count != 0)
			{
				for (int i = targetBox.Children.Count - 1; i >= 0; i--)
				{
					Box box = targetBox.Children[i];
					if (box.AcceptCaret)
					{
						return new CaretBoxInfo(targetBox.Children[i], false);
					}
					if (box.Children.Count != 0)
					{
						CaretBoxInfo leftAcceptCaretBox = GetLeftAcceptCaretBox(box);
						if (leftAcceptCaretBox != null)
						{
							return leftAcceptCaretBox;
						}
					}
				}
			}
			return null;
		}
		/// <summary>
		/// Mirror of GetRightBoxInStackBox. It scans the rows from the last one back, and a
		/// qualifying row gives its rightmost stop.
		/// </summary>
		private CaretBoxInfo GetLeftBoxInStackBox(Box stackBox, Direction direction)
		{
			if (stackBox.Children.Count == 0)
			{
				return null;
			}
			List<Box> children = stackBox.Children;
			CaretBoxInfo caretBoxInfo = null;
			for (int i = children.Count - 1; i >= 0; i--)
			{
				if (direction == Direction.Up)
				{
					if (!(children[i].BaseLine < this.CaretBoxInfo.Box.BaseLine))
					{
						continue;
					}
					caretBoxInfo = GetLeftAcceptCaretBox(children[i]);
					if (caretBoxInfo != null)
					{
						break;
					}
				}
				else if (children[i].BaseLine > this.CaretBoxInfo.Box.BaseLine)
				{
					caretBoxInfo = GetLeftAcceptCaretBox(children[i]);
					if (caretBoxInfo != null)
					{
						break;
					}
				}
			}
			return caretBoxInfo;
		}
		/// <summary>
		/// First tries a stack structure inside the caret box, then the nearest candidate above or
		/// below. It returns false once the caret has moved and true when there is no target. This
		/// matches the convention of Leftward and Rightward, where true means the caret hit an
		/// edge.
		/// </summary>
		private bool UpOrDownMove(Direction direction)
		{
			if (InnerStructUpDownJudge(direction))
			{
				return false;
			}
			List<Box> acceptBoxes = FindAcceptContentBoxes(direction, out bool hasLineStruct);
			if (DistanceJudge(acceptBoxes, direction, hasLineStruct))
			{
				return false;
			}
			return true;
		}
		/// <summary>
		/// Clears the selection boxes, and also the selection background unless Shift is held. It
		/// returns true when there is no root box and false when there is no caret source. A
		/// non-empty caret span first collapses to the caret box's edge, so the move starts from
		/// one point. As with Leftward and Rightward, a true result means the caret could not move
		/// in that direction.
		/// </summary>
		public bool CaretMoveWithDirection(Direction direction, bool isShiftKeyDown = false)
		{
			Owner.ClearSelectionBoxes();
			if (!isShiftKeyDown)
			{
				Owner.ClearSelectionBackground();
			}
			if (GetRootBox() == null)
			{
				return true;
			}
			if (CaretSource == null)
			{
				return false;
			}
			if (CaretSource.Length > 0)
			{
				UpdateCaretBoxInfoAndRefreshSource(this.CaretBoxInfo);
			}
			bool result = false;
			switch (direction)
			{
			case Direction.Up:
			case Direction.Down:
				result = UpOrDownMove(direction);
				break;
			case Direction.Left:
				result = Leftward(isShiftKeyDown);
				break;
			case Direction.Right:
				result = Rightward(isShiftKeyDown);
				break;
			}
			return result;
		}
		/// <summary>
		/// Moves into a stack row inside the caret box, for example from beside a fraction into its
		/// top or bottom, and rerenders. It returns whether the caret moved.
		/// </summary>
		private bool InnerStructUpDownJudge(Direction direction)
		{
			Box box = this.CaretBoxInfo.Box;
			CaretBoxInfo uperORUnderBoxInTargetBox = GetUperORUnderBoxInTargetBox(box, this.CaretBoxInfo.CaretAtLeft, direction);
			if (uperORUnderBoxInTargetBox != null)
			{
				UpdateCaretBoxInfoAndRefreshSource(uperORUnderBoxInTargetBox);
				Owner.Render();
				return true;
			}
			return false;
		}
		/// <summary>
		/// Looks for a stack inside the sibling on the caret's side, the previous sibling when the
		/// caret is on the left and the next one otherwise, and moves the caret into the matching
		/// row.
		/// </summary>
		private bool CloseNeighbourJudge(Direction direction)
		{
			Box box = this.CaretBoxInfo.Box;
			CaretBoxInfo neighbourBoxInfo = null;
			neighbourBoxInfo = GetSameLevelNeighbourBox(box);
			CaretBoxInfo targetBoxInfo = null;
			if (neighbourBoxInfo != null)
			{
				targetBoxInfo = GetUperORUnderBoxInTargetBox(neighbourBoxInfo.Box, !this.CaretBoxInfo.CaretAtLeft, direction);
			}
			if (targetBoxInfo != null)
			{
				UpdateCaretBoxInfoAndRefreshSource(targetBoxInfo);
				Owner.Render();
				return true;
			}
			return false;
		}
		/// <summary>
		/// Moves the caret to the nearest candidate and returns whether it moved. For matrices
		/// (hasLineStruct), it keeps the candidates whose baselines are vertically closest, then
		/// chooses the edge nearest the caret's X, starting from a limit of the root width.
		/// Otherwise it compares squared distances from (caret X, caret box baseline) to each
		/// candidate's left and right baseline points. Example: caret at (10, 20) and a candidate
		/// at X 0, width 8, baseline 30 give a left distance of 200 and a right distance of 104, so
		/// the caret lands on the right.
		/// </summary>
		private bool DistanceJudge(List<Box> boxes, Direction direction, bool hasLineStruct)
		{
			double x = this.CaretBoxInfo.CaretLocation.X;
			double baseLine = this.CaretBoxInfo.Box.BaseLine;
			Point currPoint = new Point(x, baseLine);
			double minDistance = 0.0;
			double minHorizontalDistance = GetRootBox().ActualWidth;
			Box box = null;
			bool caretAtLeft = true;
			if (boxes.Count != 0)
			{
				if (hasLineStruct)
				{
					List<Box> list = new List<Box>();
					double minVerticalDistance = 0.0;
					foreach (Box item in boxes)
					{
						Point point = new Point(item.X, item.BaseLine);
						double verticalDistance = Math.Abs(currPoint.Y - point.Y);
						// A value of 0.0 stands for "no minimum yet", so the first candidate
						// always starts the list.
						if (minVerticalDistance == 0.0 || verticalDistance < minVerticalDistance)
						{
							list.Clear();
							minVerticalDistance = verticalDistance;
							list.Add(item);
						}
						else if (verticalDistance == minVerticalDistance)
						{
							list.Add(item);
						}
					}
					foreach (Box lineItem in list)
					{
						Point leftPoint = new Point(lineItem.X, lineItem.BaseLine);
						Point rightPoint = new Point(lineItem.X + lineItem.Width, lineItem.BaseLine);
						double leftDistance = Math.Abs(currPoint.X - leftPoint.X);
						double rightDistance = Math.Abs(currPoint.X - rightPoint.X);
						// Each later row item is compared with the best edge found so far. When it
						// qualifies, its left edge is taken first and is replaced by its right
						// edge if that is nearer.
						if (leftDistance <= minHorizontalDistance || rightDistance <= minHorizontalDistance)
						{
							minHorizontalDistance = leftDistance;
							caretAtLeft = true;
							box = lineItem;
							if (rightDistance < minHorizontalDistance)
							{
								minHorizontalDistance = rightDistance;
								caretAtLeft = false;
							}
						}
					}
				}
				else
				{
					foreach (Box candidate in boxes)
					{
						// The caret's own box is skipped so that an up or down move cannot land
						// where it started.
						if (candidate == this.CaretBoxInfo.Box)
						{
							continue;
						}
						Point leftPoint = new Point(candidate.X, candidate.BaseLine);
						Point rightPoint = new Point(candidate.X + candidate.Width, candidate.BaseLine);
						double leftDistance = GetDistance(currPoint, leftPoint);
						double rightDistance = GetDistance(currPoint, rightPoint);
						if (minDistance == 0.0 || leftDistance < minDistance || rightDistance < minDistance)
						{
							minDistance = leftDistance;
							caretAtLeft = true;
							if (rightDistance < minDistance)
							{
								minDistance = rightDistance;
								caretAtLeft = false;
							}
							box = candidate;
						}
					}
				}
			}
			if (box != null)
			{
				CaretBoxInfo caretBoxInfo = new CaretBoxInfo(box, caretAtLeft);
				UpdateCaretBoxInfoAndRefreshSource(caretBoxInfo);
				Owner.Render();
				return true;
			}
			return false;
		}
		/// <summary>
		/// Returns the squared distance. No square root is taken because the values are only
		/// compared with each other.
		/// </summary>
		private double GetDistance(Point currPoint, Point tarPoint)
		{
			return Math.Pow(currPoint.X - tarPoint.X, 2.0) + Math.Pow(currPoint.Y - tarPoint.Y, 2.0);
		}
		/// <summary>
		/// Starting from the caret's content box, it collects candidates whose X lies within 2.0 of
		/// the caret box. If none are found, it widens to the next enclosing content box, and it
		/// stops once a box is its own content box. hasLineStruct is true only when the first
		/// content box is a MatrixBox.
		/// </summary>
		private List<Box> FindAcceptContentBoxes(Direction direction, out bool hasLineStruct)
		{
			Box box = this.CaretBoxInfo.Box.GetContentBox();
			if (box is MatrixBox)
			{
				hasLineStruct = true;
			}
			else
			{
				hasLineStruct = false;
			}
			List<Box> list = new List<Box>();
			while (true)
			{
				List<Box> nextLevelBoxes = FindNextLevelAcceptBoxes(box, direction, 2.0);
				if (nextLevelBoxes.Count != 0)
				{
					list = nextLevelBoxes;
					break;
				}
				Box contentBox = box.GetContentBox();
				if (box == contentBox)
				{
					break;
				}
				box = contentBox;
			}
			return list;
		}
		private Box GetRootBox()
		{
			return Owner.GetRootBox();
		}
		private List<Box> FindGloabalAcceptBoxes(Direction direction)
		{
			Box rootBox = GetRootBox();
			List<Box> list = new List<Box>();
			if (rootBox != null)
			{
				list = FindNextLevelAcceptBoxes(rootBox, direction);
			}
			return list;
		}
		/// <summary>
		/// Recursively collects caret-accepting descendants whose baseline, rounded to two
		/// decimals, is strictly above (Up) or below (any other direction) the caret box's
		/// baseline. For example, 12.004 and 12.001 both round to 12.0 and count as the same line.
		/// A horizontalLimit above 0 also requires the box's X to lie within that distance of the
		/// caret box's X. All children are searched, whether they accept the caret or not.
		/// </summary>
		private List<Box> FindNextLevelAcceptBoxes(Box targetBox, Direction direction, double horizontalLimit = 0.0)
		{
			List<Box> acceptBoxes = new List<Box>();
			if (targetBox != null)
			{
				foreach (Box child in targetBox.Children)
				{
					if (child.AcceptCaret)
					{
						double childBaseLine = Math.Round(child.BaseLine, 2);
						double caretBaseLine = Math.Round(this.CaretBoxInfo.Box.BaseLine, 2);
						if (direction == Direction.Up)
						{
							if (childBaseLine < caretBaseLine && (horizontalLimit <= 0.0 || Math.Abs(child.X - this.CaretBoxInfo.Box.X) < horizontalLimit))
							{
								acceptBoxes.Add(child);
							}
							if (child.Children.Count != 0)
							{
								List<Box> collection = FindNextLevelAcceptBoxes(child, direction, horizontalLimit);
								acceptBoxes.AddRange(collection);
							}
						}
						else
						{
							if (childBaseLine > caretBaseLine && (horizontalLimit <= 0.0 || Math.Abs(child.X - this.CaretBoxInfo.Box.X) < horizontalLimit))
							{
								acceptBoxes.Add(child);
							}
							if (child.Children.Count != 0)
							{
								List<Box> collection2 = FindNextLevelAcceptBoxes(child, direction, horizontalLimit);
								acceptBoxes.AddRange(collection2);
							}
						}
					}
					else if (child.Children.Count != 0)
					{
						List<Box> collection3 = FindNextLevelAcceptBoxes(child, direction, horizontalLimit);
						acceptBoxes.AddRange(collection3);
					}
				}
			}
			return acceptBoxes;
		}
		/// <summary>
		/// Returns the sibling before targetBox when the caret is on the left, or the one after it
		/// otherwise, always with CaretAtLeft false. It returns null at the ends or for a root box.
		/// </summary>
		private CaretBoxInfo GetSameLevelNeighbourBox(Box targetBox, bool consideChild = true)
		{
			Box parent = targetBox.Parent;
			if (parent == null)
			{
				return null;
			}
			if (this.CaretBoxInfo.CaretAtLeft)
			{
				int index = parent.Children.IndexOf(targetBox);
				if (index != 0)
				{
					return new CaretBoxInfo(parent.Children[index - 1], false);
				}
			}
			else
			{
				int index = parent.Children.IndexOf(targetBox);
				if (index < parent.Children.Count - 1)
				{
					return new CaretBoxInfo(parent.Children[index + 1], false);
				}
			}
			return null;
		}
		/// <summary>
		/// Mirror of Leftward. When no stop exists to the right, the caret goes to the right edge
		/// of the nearest ancestor that accepts it. It returns true when the caret cannot move
		/// further.
		/// </summary>
		private bool Rightward(bool isShiftKeyDown = false)
		{
			if (this.CaretBoxInfo != null)
			{
				CaretBoxInfo rightBox = GetRightBox(this.CaretBoxInfo.Box, !isShiftKeyDown);
				if (rightBox != null)
				{
					VerifyTargetBoxInfoAfterCaretMove(rightBox, Direction.Right, isShiftKeyDown);
					UpdateCaretBoxInfoAndRefreshSource(rightBox);
					Owner.Render();
				}
				else
				{
					Box box = this.CaretBoxInfo.Box;
					for (Box parent = box.Parent; parent != null; parent = parent.Parent)
					{
						if (parent.AcceptCaret)
						{
							box = parent;
							break;
						}
					}
					if (box != this.CaretBoxInfo.Box)
					{
						rightBox = new CaretBoxInfo(box, false);
						if (!this.CaretBoxInfo.IsCaretAtSamePostion(rightBox))
						{
							VerifyTargetBoxInfoAfterCaretMove(rightBox, Direction.Right, isShiftKeyDown);
							UpdateCaretBoxInfoAndRefreshSource(rightBox);
							Owner.Render();
						}
						else
						{
							return true;
						}
					}
					else
					{
						return true;
					}
				}
			}
			return false;
		}
		/// <summary>
		/// Finds the next stop to the right of targetBox. If the caret X equals the box's left X
		/// and the box is not a placeholder, the caret is on its left edge, so the search tries the
		/// first stop inside its children, then the box's right edge, then the siblings to its
		/// right. Otherwise only the siblings are searched. If still nothing is found, it tries the
		/// box's right edge, unless the caret is already there, and then climbs to the parent with
		/// consideChild false.
		/// </summary>
		public CaretBoxInfo GetRightBox(Box targetBox, bool consideChild = true)
		{
			Point caretLocation = this.CaretBoxInfo.CaretLocation;
			CaretBoxInfo caretBoxInfo = null;
			if (targetBox.X == caretLocation.X && !(targetBox is PlaceHolderBox))
			{
				if (consideChild && targetBox.Children.Count > 0)
				{
					caretBoxInfo = GetNextLevelRightBox(0, targetBox);
				}
				if (caretBoxInfo == null)
				{
					if (targetBox.AcceptCaret && !this.CaretBoxInfo.IsCaretAtSamePostion(new CaretBoxInfo(targetBox, false)))
					{
						caretBoxInfo = new CaretBoxInfo(targetBox, false);
					}
					if (caretBoxInfo == null && targetBox.Parent != null)
					{
						caretBoxInfo = GetSameLevelRightBox(targetBox);
					}
				}
			}
			else if (targetBox.Parent != null)
			{
				caretBoxInfo = GetSameLevelRightBox(targetBox);
			}
			if (caretBoxInfo == null && targetBox.Parent != null)
			{
				if (targetBox.AcceptCaret && !this.CaretBoxInfo.IsCaretAtSamePostion(new CaretBoxInfo(targetBox, false)))
				{
					caretBoxInfo = new CaretBoxInfo(targetBox, false);
				}
				if (caretBoxInfo == null)
				{
					Box parent = targetBox.Parent;
					caretBoxInfo = GetRightBox(parent, consideChild: false);
				}
			}
			return caretBoxInfo;
		}
		/// <summary>
		/// Reads the Shift state straight from the keyboard, since no flag is passed in. It returns
		/// null when there is no caret box. Scanning from index up, the first child that accepts
		/// the caret and whose left edge is not the caret position is taken, caret on its left. If
		/// its left edge is the caret position, then without Shift the search goes into its
		/// children, and otherwise the caret goes to its right edge. Without Shift, children that
		/// do not accept the caret are searched inside as well.
		/// </summary>
		private CaretBoxInfo GetNextLevelRightBox(int index, Box targetBox)
		{
			Box box = null;
			bool caretAtLeft = false;
			Point caretLocation = default(Point);
			double caretHeight = 0.0;
			bool isShiftDown = Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift);
			if (this.CaretBoxInfo != null && this.CaretBoxInfo.Box != null)
			{
				this.CaretBoxInfo.updateCaretLocation(ref caretLocation, ref caretHeight);
			}
			else
			{
				return null;
			}
			for (int i = index; i < targetBox.Children.Count; i++)
			{
				Box child = targetBox.Children[i];
				if (child.AcceptCaret)
				{
					if (!this.CaretBoxInfo.IsCaretAtSamePostion(new CaretBoxInfo(child, true)))
					{
						box = child;
						caretAtLeft = true;
						break;
					}
					if (!isShiftDown && box == null && child.Children.Count >= 1)
					{
						CaretBoxInfo nextLevelRightBox = GetNextLevelRightBox(0, child);
						if (nextLevelRightBox != null)
						{
							return nextLevelRightBox;
						}
					}
					box = child;
					caretAtLeft = false;
					break;
				}
				if (!isShiftDown && box == null && child.Children.Count >= 1)
				{
					CaretBoxInfo childRightBox = GetNextLevelRightBox(0, child);
					if (childRightBox != null)
					{
						return childRightBox;
					}
				}
			}
			if (box != null)
			{
				return new CaretBoxInfo(box, caretAtLeft);
			}
			return null;
		}
		/// <summary>
		/// Searches only the siblings after targetBox. It returns null for the last child or a root
		/// box.
		/// </summary>
		internal CaretBoxInfo GetSameLevelRightBox(Box targetBox)
		{
			Box parent = targetBox.Parent;
			if (parent == null)
			{
				return null;
			}
			int index = parent.Children.IndexOf(targetBox);
			if (index < parent.Children.Count - 1)
			{
				return GetNextLevelRightBox(index + 1, parent);
			}
			return null;
		}
		/// <summary>
		/// Searches the descendants depth-first and returns the caret-accepting box whose right
		/// edge (X + Width) lies furthest right. On a tie the earlier box is kept. A
		/// caret-accepting child that beats the current edge is not searched further. Example: A (X
		/// 0, W 5, accepts the caret), then B (does not accept it) containing C (X 6, W 4); A sets
		/// the edge to 5, B is searched, and C at 10 wins.
		/// </summary>
		private Box GetLastCaretBoxInBox(Box targetBox, double right)
		{
			Box result = null;
			foreach (Box child in targetBox.Children)
			{
				if (child.AcceptCaret && child.X + child.Width > right)
				{
					result = child;
					right = child.X + child.Width;
				}
				else
				{
					Box lastCaretBoxInBox = GetLastCaretBoxInBox(child, 0.0);
					if (lastCaretBoxInBox != null && lastCaretBoxInBox.X + lastCaretBoxInBox.Width > right)
					{
						result = lastCaretBoxInBox;
						right = lastCaretBoxInBox.X + lastCaretBoxInBox.Width;
					}
				}
			}
			return result;
		}
	}

}
