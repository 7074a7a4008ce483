/*
 * Runs the pre-boot manager window. On load a background worker checks whether the process runs as
 * an administrator, and its completion handler, back on the UI thread, lays out the window and
 * fills the enrolled-users grid. GetEnrolledTemplates reads sensor, pre-boot and SSO state through
 * UtilityWrapper and builds two lists in step: display rows for the grid and a matching list of
 * SID strings. Selecting a row stores its display name and, by row index, its SID, and the delete
 * button passes that SID to DeleteTemplate and then rebuilds both lists.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using PrebootManager;
using DallaTro;
using System.Collections.ObjectModel;
using System.Reflection;

namespace PrebootManager
{
    public partial class PreBoootManager
    {
        /// <summary>
        /// Created in the constructor. Its DoWork handler runs the administrator check off the UI
        /// thread, and its completion handler does the rest of the loading.
        /// </summary>
        BackgroundWorker worker;
        /// <summary>
        /// Written by worker_DoWork and read afterwards on the UI thread. RunWorkerCompleted fires
        /// only after DoWork has returned, so the completion handler always sees the result.
        /// </summary>
        private static bool isAdmin = false;
        /// <summary>
        /// Holds the display name (machine\name) of the selected grid row. It only labels the
        /// delete prompt, and an empty value blocks deletion.
        /// </summary>
        private static string userName = string.Empty;
        /// <summary>
        /// Holds the SID string of the selected row, taken from enrolllist by row index and passed
        /// to DeleteTemplate.
        /// </summary>
        private static string sidString = string.Empty;
        /// <summary>
        /// These public static values mirror the two check boxes and are set only by their Checked
        /// and Unchecked handlers.
        /// </summary>
        public static bool isPbaCheck = false;
        public static bool isSsoCheck = false;
        public static string title = string.Empty;

        /// <summary>
        /// Each PBA and SSO state query below is compared with this value, and on a match the
        /// application is asked to shut down.
        /// </summary>
        internal const UInt32 WINBIO_E_ENROLLMENT_IN_PROGRESS = 0x80098007;

       /// <summary>
       /// Sends text to an attached debugger. In this class it is used only to trace state.
       /// </summary>
       [DllImport("kernel32.dll", EntryPoint = "OutputDebugString", SetLastError = true)]
       public static extern void OutputDebugString(string lpoutputstring);

        /// <summary>
        /// With level 10 this fills a system-allocated USER_INFO_10 buffer that must be released
        /// with NetApiBufferFree. It returns 0 on success.
        /// </summary>
        [DllImport("Netapi32.dll", EntryPoint = "NetUserGetInfo", ExactSpelling = true, CharSet = CharSet.Unicode)]
        private static extern int NetUserGetInfo(
        [MarshalAs(UnmanagedType.LPWStr)] string ServerName,
        [MarshalAs(UnmanagedType.LPWStr)] string UserName,
       
        Int32 level,
        out IntPtr BufPtr
            );

        [DllImport("Netapi32.dll", EntryPoint = "NetApiBufferFree", SetLastError = true)]
        private static extern int NetApiBufferFree(
            IntPtr Buffer
        );

        private ObservableCollection <EnrolledTemplates> fingerId = new ObservableCollection<EnrolledTemplates>();
        
        public ObservableCollection<EnrolledTemplates> Templates
        {
            get
            {
               return fingerId;
            }
        }

        /// <summary>
        /// Holds the raw entries from UtilityWrapper.GetEnrolledUsers, each keyed by a SID string
        /// in UserName. They are grouped into one grid row per SID.
        /// </summary>
        List<EnrolledUsers> enroll_users = new List<EnrolledUsers>();
        /// <summary>
        /// Parallel to the grid's ItemsSource, in the same order, so the selected item's index in
        /// that list reads the SID from here whatever order the grid is sorted in.
        /// </summary>
        List<EnrolledUsers> enrolllist = new List<EnrolledUsers>();
        

        /// <summary>
        /// Only wires the worker handlers here. The work starts in Window_Loaded, so the controls
        /// exist before the completion handler uses them.
        /// </summary>
        public PreBoootManager()
       {
            InitializeComponent();

            worker = new BackgroundWorker();
            worker.WorkerReportsProgress = true;
            worker.DoWork += new DoWorkEventHandler(worker_DoWork);
            worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(worker_RunWorkerCompleted);

        }

        /// <summary>
        /// Mirrors the native USER_INFO_10 layout of four wide-string pointers in this order.
        /// PtrToStructure reads it in GetCurrentUserName.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct USER_INFO_10
        {
          [MarshalAs(UnmanagedType.LPWStr)]
          public string usri10_name;
          [MarshalAs(UnmanagedType.LPWStr)]
          public string usri10_comment;
          [MarshalAs(UnmanagedType.LPWStr)]
          public string usri10_usr_comment;
          [MarshalAs(UnmanagedType.LPWStr)]
          public string usri10_full_name;
        }

        /// <summary>
        /// Deletes the selected user's templates after a Yes/No prompt. userName only gates and
        /// labels the prompt, while sidString is what identifies the user to DeleteTemplate. A
        /// return of 0 counts as success, and any other value is shown as a number.
        /// </summary>
        private void Rem_tmp_btn_Click(object sender, RoutedEventArgs e)
        {
            if (userName == string.Empty || userName == null)
            {
                MessageBox.Show("Please select a user from above data table and then click Delete fingerprints button", title);
                return;
            }

            MessageBoxResult result = MessageBox.Show("Are you sure you want to delete enrolled fingerprints for user " + userName + " ?", title, MessageBoxButton.YesNo, MessageBoxImage.Warning);

            if (result == MessageBoxResult.Yes)
            {
                try
                {
                    UInt32 ret = UtilityWrapper.DeleteTemplate(0xFF, sidString);
                    if (ret == 0)
                    {
                        MessageBox.Show("User Enrolled Templates deleted successfully", "Pre-boot Manager");
                    }
                    else
                    {
                        MessageBox.Show("Failed to delete enrolled templates: " + ret, title);
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message, title );
                }
                
                // GetEnrolledTemplates appends to enrolllist, so this clear keeps its indexes
                // aligned with the new grid rows. The rebuild also runs when the deletion failed
                // or threw.
                enrolllist.Clear();
                GetEnrolledTemplates();
            }


        }

        /// <summary>
        /// Sets the caption used by every message box in this class before any message can appear,
        /// then starts the administrator check.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            title = "Pre-boot Manager"; 
            worker.RunWorkerAsync();
        }

        /// <summary>
        /// Runs on a pool thread and touches no controls. It only records whether the current token
        /// is in the built-in Administrators role.
        /// </summary>
        private void worker_DoWork(object sender, DoWorkEventArgs e)
        {
            WindowsIdentity identity = WindowsIdentity.GetCurrent();
            WindowsPrincipal principal = new WindowsPrincipal(identity);

            if (principal.IsInRole(WindowsBuiltInRole.Administrator))
            {
                isAdmin = true;
            }
            else
            {
                isAdmin = false;
            }
           
        }

        /// <summary>
        /// For non-administrators, hides the PBA and SSO boxes and moves the label, grid and delete
        /// button into the freed space. The grid is filled only after that, because
        /// GetEnrolledTemplates branches on isAdmin.
        /// </summary>
        private void worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (isAdmin == false)
            {
                pbaCheck.Visibility = System.Windows.Visibility.Hidden;
                sso_chk.Visibility = System.Windows.Visibility.Hidden;
                manage_lbl.Margin = new Thickness(7, 10, 0, 0);
                manage_lbl.HorizontalAlignment = HorizontalAlignment.Left;
                manage_lbl.VerticalAlignment = VerticalAlignment.Top;
                enrolledusers.HorizontalAlignment = HorizontalAlignment.Left;
                enrolledusers.VerticalAlignment = VerticalAlignment.Top;
                enrolledusers.Margin = new Thickness(10, 37, 0, 0);
                Rem_tmp_btn.HorizontalAlignment = HorizontalAlignment.Right;
                Rem_tmp_btn.VerticalAlignment = VerticalAlignment.Bottom;
                Rem_tmp_btn.Margin = new Thickness(0, 0, 10, 130);
                
            }

            GetEnrolledTemplates();

            // Shows the assembly version in four parts, for example Version 1.0.0.0.
            string exeVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString();
            lable_version.Text = "Version " + exeVersion;
            enrolledusers.Focus();
            // Makes Enter press the delete button, which still asks for confirmation first.
            Rem_tmp_btn.IsDefault = true;

        }

        /// <summary>
        /// Fills enrollUser with grid rows and appends the matching SIDs to enrolllist in the same
        /// order, so callers must clear enrolllist first. Administrators also get the PBA and SSO
        /// state and, when g_mUnitId is positive, every enrolled user; other cases count only the
        /// current user's fingers. The grid's ItemsSource is always set to a List of EnrolledUsers.
        /// </summary>
        private void GetEnrolledTemplates()
        {
            List<EnrolledUsers> enrollUser = new List<EnrolledUsers>();
            int sensorCount = UtilityWrapper.NumberofSensors();
            // Enabled on every rebuild. The branches below disable it again when no templates are
            // found.
            Rem_tmp_btn.IsEnabled = true;

            // With no sensor the grid is emptied, in step with the SID list.
            if (sensorCount == 0)
            {
               MessageBox.Show("Please connect fingerprint sensor", title);
               enrolledusers.ItemsSource = enrollUser;
               return;
            }

            if (isAdmin)
            {

                UInt32 ret = 0;
                
                // Each positive unit id gets its own state query, so both queries can run.
                if (UtilityWrapper.g_mUnitId > 0)
                {
                    
                    ret = UtilityWrapper.GetPBAState();
                    if (ret == WINBIO_E_ENROLLMENT_IN_PROGRESS)

                    {
                        MessageBox.Show("Enrollment is in progress, please finish or cancel it and then open Pre-Boot Manager", title);
                        Application.Current.Shutdown();
                    }
                    
                }

                if (UtilityWrapper.g_rUnitId > 0)
                {
                    ret = UtilityWrapper.GetPBAStateRaptor();
                    if (ret == WINBIO_E_ENROLLMENT_IN_PROGRESS)

                    {
                        MessageBox.Show("Enrollment is in progress, please finish or cancel it and then open Pre-Boot Manager", title);
                        Application.Current.Shutdown();
                    }

                }

                // Logs only the result of the last query that ran. When both units exist,
                // GetPBAStateRaptor overwrites ret.
                OutputDebugString("GetPBAState returns: " + ret);

                
                // Checking the box raises pbaCheck_Checked, which enables sso_chk and sets
                // isPbaCheck.
                if (UtilityWrapper.isPbaSet || UtilityWrapper.isRaptPbaSet)
                {
                    pbaCheck.IsChecked = true;
                   
                    OutputDebugString("PBA Enabled");

                    // The SSO state is queried only for the g_mUnitId unit. isSsoSet is read from
                    // UtilityWrapper either way.
                    if (UtilityWrapper.g_mUnitId > 0)
                    {
                        ret = UtilityWrapper.GetSSOState();
                        if (ret == WINBIO_E_ENROLLMENT_IN_PROGRESS)
                        {
                            MessageBox.Show("Enrollment is in progress, please finish or cancel it and then open Pre-Boot Manager", title);
                            Application.Current.Shutdown();
                        }

                        OutputDebugString("GetSSOState returns: " + ret);
                        
                    }

                    if (UtilityWrapper.isSsoSet)
                    {

                        OutputDebugString("SSO Enabled");
                        sso_chk.IsChecked = true;
                    }

                    else
                    {

                        OutputDebugString("SSO Disabled");
                    }



                }

                else
                {
                    OutputDebugString("SSO disabled");
                }


                // When g_mUnitId is positive all users are listed; otherwise the g_rUnitId branch
                // lists only the current user. If neither is positive, the grid gets an empty list
                // and the button stays enabled.
                if (UtilityWrapper.g_mUnitId > 0)
                {
                    enroll_users = UtilityWrapper.GetEnrolledUsers();
                    string machineName = string.Empty;
                    
                    if (enroll_users.Count > 0)
                    {
                        // Groups the entries by SID and counts them. For example, three entries
                        // for one SID and one for another give two rows with counts 3 and 1.
                        var _query = from u in enroll_users
                                     group u by new
                                     {
                                         u.UserName
                                     } into g
                                     select new
                                     {
                                         g.Key.UserName,
                                         Count = g.Count(),
                                     };

                        foreach (var result in _query)
                        {

                              string fullName = string.Empty;
                              // Reset for each row so a failed lookup does not reuse the previous
                              // row's machine name.
                              machineName = string.Empty;
                              try

                              { 
                                  // Turns the SID into MACHINE\account, then asks NetUserGetInfo
                                  // for the full name. If the SID is unmapped, machineName stays
                                  // empty and the row shows \Unknown. If the name has no
                                  // backslash, the index 1 access throws and the row shows the
                                  // whole name followed by \Unknown.
                                  fullName = new SecurityIdentifier(result.UserName).Translate(typeof(NTAccount)).ToString();
                                  machineName = fullName.Split('\\')[0];
                                  // This local shadows the static userName field, so the current
                                  // selection is not touched.
                                  string userName = fullName.Split('\\')[1];
                                  fullName = GetCurrentUserName(machineName, userName);
                              }
                              catch
                              {
                                  fullName = "Unknown";
                              }
                              if (string.IsNullOrEmpty(fullName))
                              {
                                    fullName = "Unknown";
                               }

                               // Adds both entries together so that grid row i matches
                               // enrolllist[i].
                               enrollUser.Add(new EnrolledUsers() { UserName = machineName + "\\" + fullName, EnrolledFingers = result.Count });

                               enrolllist.Add(new EnrolledUsers() { UserName = result.UserName, EnrolledFingers = result.Count });

                        }

                    }

                    else
                    {
                        Rem_tmp_btn.IsEnabled = false;
                    }
                }

                else if (UtilityWrapper.g_rUnitId > 0)
                {
                    Int32 count = 0;
                    // Only the current process user is looked up here. count starts at 0 and is
                    // read after the call.
                    SecurityIdentifier sidValue = System.Security.Principal.WindowsIdentity.GetCurrent().User;
                    UtilityWrapper.ListEnrolledFingers(ref count, sidValue.ToString());

                    string machineName = WindowsIdentity.GetCurrent().Name.Split('\\')[0];
                    string _userName = WindowsIdentity.GetCurrent().Name.Split('\\')[1];
                    string fullName = GetCurrentUserName(machineName, _userName);


                    if (count > 0)
                    {
                        enrollUser.Add(new EnrolledUsers() { UserName = machineName + "\\" + fullName, EnrolledFingers = count });
                        enrolllist.Add(new EnrolledUsers() { UserName = sidValue.ToString(), EnrolledFingers = count });
                    }

                    else
                    {
                        Rem_tmp_btn.IsEnabled = false;
                    }
                }

            }
 
            else
            {
                // Non-administrators get the same single-user listing as the g_rUnitId branch,
                // whatever unit ids are set.
                Int32 count = 0;
                SecurityIdentifier sidValue = System.Security.Principal.WindowsIdentity.GetCurrent().User;
                UtilityWrapper.ListEnrolledFingers(ref count, sidValue.ToString());
                string machineName = WindowsIdentity.GetCurrent().Name.Split('\\')[0];
                string userName = WindowsIdentity.GetCurrent().Name.Split('\\')[1];
                string fullName = GetCurrentUserName(machineName, userName);

                if (count > 0)
                {
                    enrollUser.Add(new EnrolledUsers() { UserName = machineName + "\\" + fullName, EnrolledFingers = count });
                    enrolllist.Add(new EnrolledUsers() { UserName = sidValue.ToString(), EnrolledFingers = count });
                }
                else
                {
                    Rem_tmp_btn.IsEnabled = false;
                }

            }

            if (enrollUser != null)
            {
               enrolledusers.ItemsSource = enrollUser;
            }
        }

        /// <summary>
        /// Stores the last added cell's display name in userName, then finds the selected item's
        /// index in ItemsSource and reads the SID at that index from enrolllist. IndexOf returns -1
        /// when nothing is selected, which leaves sidString as it was. Any exception is shown in a
        /// message box.
        /// </summary>
        private void enrolledusers_SelectedCellsChanged(object sender, SelectedCellsChangedEventArgs e)
        {
            IList<DataGridCellInfo> selectedCells = e.AddedCells;
            DataGrid dataGrid = sender as DataGrid;
            
            int selectedRow = 0;

            try
            {
                foreach (DataGridCellInfo info in selectedCells)
                {
                    userName = ((EnrolledUsers)info.Item).UserName;
                }
                selectedRow = ((IList<EnrolledUsers>)dataGrid.ItemsSource).IndexOf((EnrolledUsers)dataGrid.SelectedItem);

                if (selectedRow >= 0)
                {
                    sidString = enrolllist[selectedRow].UserName;
                }

            }

            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, title);
            }
        }

        /// <summary>
        /// Gives the box a 2-pixel border in the given color, enables the SSO box and sets
        /// isPbaCheck.
        /// </summary>
        private void pbaCheck_Checked(object sender, RoutedEventArgs e)
        {
            var b = new BrushConverter();

            SolidColorBrush borderColor = (SolidColorBrush)b.ConvertFrom("#FF1F89F3");
            pbaCheck.BorderBrush = borderColor;
            pbaCheck.BorderThickness = new Thickness(2, 2, 2, 2);


            sso_chk.IsEnabled = true;
            isPbaCheck = true;
        }

        /// <summary>
        /// Restores the 1-pixel black border, switches SSO off through UtilityWrapper if isSsoSet
        /// is true, and disables the SSO box. The sso_chk check state and isSsoCheck are left
        /// unchanged.
        /// </summary>
        private void pbaCheck_Unchecked(object sender, RoutedEventArgs e)
        {
            pbaCheck.BorderBrush = Brushes.Black;
            pbaCheck.BorderThickness = new Thickness(1, 1, 1, 1);

            if (UtilityWrapper.isSsoSet)
            {
                UtilityWrapper.SetSSOState(UtilityWrapper.SYNA_COMMON_PROPERTY_STATE_OFF);
            }

            sso_chk.IsEnabled = false;
           
            isPbaCheck = false;
        }

        private void clrdata_btn_Click(object sender, RoutedEventArgs e)
        {
            OutputDebugString("Preboot manager, close button click event");
            Application.Current.Shutdown();
        }

        /// <summary>
        /// Changes only the styling and isSsoCheck. No state is sent to UtilityWrapper here.
        /// </summary>
        private void sso_chk_Checked(object sender, RoutedEventArgs e)
        {
            var b = new BrushConverter();

            SolidColorBrush borderColor = (SolidColorBrush)b.ConvertFrom("#FF1F89F3");
            sso_chk.BorderBrush = borderColor;
            sso_chk.BorderThickness = new Thickness(2, 2, 2, 2);
            isSsoCheck = true;
        }

        private void sso_chk_Unchecked(object sender, RoutedEventArgs e)
        {
            sso_chk.BorderBrush = Brushes.Black;
            sso_chk.BorderThickness = new Thickness(1, 1, 1, 1);
            isSsoCheck = false;
        }

        /// <summary>
        /// Returns the full name from NetUserGetInfo level 10. If the call fails or the full name
        /// is exactly an empty string, it returns userName instead. Any exception is shown in a
        /// message box, and the name gathered so far is returned.
        /// </summary>
        public static string GetCurrentUserName(string machineName, string userName)
        {
            string name = string.Empty;
            try
            { 
                IntPtr ptr;
                if (NetUserGetInfo(machineName, userName, 10, out ptr) == 0)
                {
                    var info = (USER_INFO_10)Marshal.PtrToStructure(ptr, typeof(USER_INFO_10));
                    name = info.usri10_full_name;
                }
                if(name == string.Empty)
                {
                    name = userName;
                }

                // PtrToStructure has already copied the structure's strings into managed strings,
                // so the native buffer can be released here.
                NetApiBufferFree(ptr);
                ptr = IntPtr.Zero;
            }

            catch (Exception ex)
            {
                MessageBox.Show("Exception caught in ValidityFMA while retrieve username: " + ex.Message);
            }

            return name;
        }
    }
}
