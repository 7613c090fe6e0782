/*
 * Extension methods for WPF code that set or clear a cursor on the UI dispatcher, run modal
 * dialogs through a shared owner list held by the main window instance, and test substring
 * containment. ShowDialogExtention treats the last list entry as the current owner, dims it while
 * the dialog runs, then pops and hides windows of the dialog's type, deferring their Close until
 * only the main window remains on top.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace GalviRio
{
    static class ExtensionMethodsHelper
    {
        public static void WaitCursor<T>(this T obj) where T : DependencyObject
        {
            try
            {
                // Invoke runs the lambda synchronously on the UI thread, so background callers can
                // change the cursor; objects that are not a FrameworkElement are left unchanged
                // and exceptions are swallowed.
                Application.Current?.Dispatcher?.Invoke(() =>
                {
                    if (obj != null)
                    {
                        if ((obj as FrameworkElement) != null)
                            (obj as FrameworkElement).Cursor = Cursors.Wait;
                    }
                });
            }
            catch (Exception) { }
        }

        public static void ClearCursor<T>(this T obj) where T : DependencyObject
        {
            try
            {
                Application.Current?.Dispatcher?.Invoke(() =>
                {
                    if (obj != null)
                    {
                        if ((obj as FrameworkElement) != null)
                            (obj as FrameworkElement).Cursor = Cursors.Arrow;
                    }
                    // Runs even when obj is null, so any application-wide cursor override is
                    // always removed.
                    Mouse.OverrideCursor = null;
                });
            }
            catch (Exception) { }
        }

        public static bool ShowDialogExtention<T>(this T obj) where T : Window
        {
            bool showdialogresult = false;
            // Seeding the list with the main window keeps it at the bottom, so LastOrDefault below
            // returns a window whenever the list is empty at entry.
            if (RemotePCMainUI.GetInstance.IsAnyPopUpWindowDisplayingOwnerObjectList.Count == 0)
            {
                RemotePCMainUI.GetInstance.IsAnyPopUpWindowDisplayingOwnerObjectList.Add(RemotePCMainUI.GetInstance);
            }

            Window currentOwnerObject = RemotePCMainUI.GetInstance.IsAnyPopUpWindowDisplayingOwnerObjectList.AsQueryable().LastOrDefault();
            try
            {
                // Types are compared by name: asking to show a dialog of the same type as the
                // current top owner raises that owner instead and returns false without showing
                // anything.
                if (currentOwnerObject.GetType().Name == obj.GetType().Name)
                {
                    currentOwnerObject.Topmost = true;
                    currentOwnerObject.Focus();
                    currentOwnerObject.BringIntoView();
                    return false;
                }
                else
                {
                    RemotePCMainUI.GetInstance.IsAnyPopUpWindowDisplayingOwnerObjectList.Add(obj);
                    // Example: if the owner is the main window its opacity ends at 0.3; if it is
                    // another popup, 0.8. Either way it goes back to 1 once ShowDialog returns.
                    currentOwnerObject.Opacity = 0.8;
                    if (currentOwnerObject == RemotePCMainUI.GetInstance)
                    {
                        currentOwnerObject.Opacity = 0.3;
                    }
                    showdialogresult = obj.ShowDialog().Value;
                    currentOwnerObject.Opacity = 1;
                    // The top entry is removed unless it is the main window itself.
                    var performCloseOperation = RemotePCMainUI.GetInstance.IsAnyPopUpWindowDisplayingOwnerObjectList.AsQueryable().LastOrDefault();
                    if (performCloseOperation != RemotePCMainUI.GetInstance)
                    {
                        RemotePCMainUI.GetInstance.IsAnyPopUpWindowDisplayingOwnerObjectList.Remove(performCloseOperation);
                    }
                    // Any remaining entries of the same type name are hidden and queued instead of
                    // closed immediately.
                    var listofwindows = RemotePCMainUI.GetInstance.IsAnyPopUpWindowDisplayingOwnerObjectList.Where(x => x.GetType().Name == obj.GetType().Name).ToList();
                    foreach (var item in listofwindows)
                    {
                        RemotePCMainUI.GetInstance.IsAnyPopUpWindowDisplayingOwnerObjectList.Remove(item);
                        item.Hide();
                        RemotePCMainUI.GetInstance.CloseWindowsAtAllPopupsClosedList.Add(item);
                    }
                    // Queued windows are closed only once the main window is top again, meaning no
                    // popups remain.
                    if (performCloseOperation == RemotePCMainUI.GetInstance)
                    {
                        foreach (var item in RemotePCMainUI.GetInstance.CloseWindowsAtAllPopupsClosedList)
                        {
                            item.Close();
                        }
                        RemotePCMainUI.GetInstance.CloseWindowsAtAllPopupsClosedList.Clear();
                    }
                }
            }
            catch (Exception ex)
            {
                // On failure the owner's opacity is restored, the exception is logged, and the
                // result stays false.
                if (currentOwnerObject != null)
                {
                    currentOwnerObject.Opacity = 1;
                }                  
                Log.WriteLogFile($"Exception @ ShowDialogExtention{ex.ToString()}");
            }
            return showdialogresult;
        }
        public static bool ContainsWithIgnoreCase(this string source, string toCheck, StringComparison comp)
        {
            // A null source makes the lifted comparison null >= 0, which is false; an empty
            // toCheck gives index 0, so true.
            return source?.IndexOf(toCheck, comp) >= 0;
        }
    }
}
