using IXVEVO.SupportFramework.Common.Utilities;
using Microsoft.VisualBasic;
using Microsoft.Win32.TaskScheduler;
using SydaRo.Models;
using System;
using System.Collections;
using System.IO;
using System.Reflection;
using System.Security.Principal;

namespace SydaRo.Utils
{
    /// <summary>
    /// Registers, finds, starts and removes the Windows scheduled tasks of the app. The warranty
    /// and device-scan tasks run this program with the switch of the job (see
    /// CommandLineOptions). All tasks live in the root task folder under their plain names, so a
    /// name is registered only once and registering it again replaces the task.
    /// </summary>
    public static class TaskCreator
    {
        /// <summary>
        /// Set from the registry value "disableIdleSetting". While it is false, the tasks start
        /// only once the computer is idle; while it is true, they start at their time.
        /// </summary>
        public static bool disableIdleSetting = false;

        /// <summary>
        /// The program the tasks run: the executable of the current process.
        /// </summary>
        private static string AppExePath
        {
            get { return Assembly.GetExecutingAssembly().Location; }
        }

        /// <summary>
        /// Registers a task that runs this program with arguments. With no startTime (default or
        /// MinValue) it runs once after delay; with a startTime it runs once at that time, and
        /// delay is not used. With repeat it runs again every delay after the first run. The
        /// last reminder does not wait for the computer to be idle, because its day is the last
        /// one on which the offer can be shown. Returns true when the task is registered.
        /// </summary>
        public static bool RegisterTask(string taskName, string description, string arguments, TimeSpan delay, DateTime startTime = default(DateTime), bool repeat = false, bool isLastReminder = false)
        {
            bool isRegistered = false;
            try
            {
                using (TaskService taskService = new TaskService())
                {
                    TaskDefinition taskDefinition = taskService.NewTask();
                    taskDefinition.RegistrationInfo.Description = description;
                    taskDefinition.Triggers.Add(CreateTrigger(delay, startTime, repeat, DateTime.Now));
                    taskDefinition.Actions.Add(new ExecAction(AppExePath, arguments, Path.GetDirectoryName(AppExePath)));
                    ApplySettings(taskDefinition, !disableIdleSetting && !isLastReminder);

                    // The run writes the app's settings under HKLM, so the task gets the same
                    // rights as the run that registers it.
                    if (new WindowsPrincipal(WindowsIdentity.GetCurrent()).IsInRole(WindowsBuiltInRole.Administrator))
                    {
                        taskDefinition.Principal.RunLevel = TaskRunLevel.Highest;
                    }

                    taskService.RootFolder.RegisterTaskDefinition(taskName, taskDefinition, TaskCreation.CreateOrUpdate, null, null, TaskLogonType.InteractiveToken, null);
                    isRegistered = true;
                }

                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Registered task " + taskName + " (" + description + ") with arguments \"" + arguments + "\"");
                }
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Exception in RegisterTask(" + taskName + "): " + ex.Message);
                }
            }
            return isRegistered;
        }

        /// <summary>
        /// The trigger of RegisterTask. Without a startTime (default or MinValue) it fires at now
        /// plus delay, otherwise at startTime. With repeat it fires again every delay without end.
        /// </summary>
        internal static TimeTrigger CreateTrigger(TimeSpan delay, DateTime startTime, bool repeat, DateTime now)
        {
            TimeTrigger trigger = new TimeTrigger(startTime == DateTime.MinValue ? now.Add(delay) : startTime);
            if (repeat)
            {
                trigger.Repetition.Interval = delay;
            }
            return trigger;
        }

        /// <summary>
        /// Each task is a product's only next run, and the run registers the one after it, so a
        /// start missed while the computer was off or on battery would end the product's checks.
        /// With waitForIdle the task starts once the computer is idle, and is not stopped when
        /// the user comes back, because the window it shows waits for the user's answer.
        /// </summary>
        private static void ApplySettings(TaskDefinition taskDefinition, bool waitForIdle)
        {
            taskDefinition.Settings.StartWhenAvailable = true;
            taskDefinition.Settings.DisallowStartIfOnBatteries = false;
            taskDefinition.Settings.StopIfGoingOnBatteries = false;
            taskDefinition.Settings.RunOnlyIfIdle = waitForIdle;
            if (waitForIdle)
            {
                taskDefinition.Settings.IdleSettings.StopOnIdleEnd = false;
            }
        }

        /// <summary>
        /// Deletes the task; a task that does not exist is not an error.
        /// </summary>
        public static void RemoveTask(string taskName)
        {
            try
            {
                using (TaskService taskService = new TaskService())
                {
                    taskService.RootFolder.DeleteTask(taskName, false);
                }
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Exception in RemoveTask(" + taskName + "): " + ex.Message);
                }
            }
        }

        /// <summary>
        /// Returns a 1-based Collection of DictionaryEntry items, task name to next run time
        /// (DateTime.MinValue when the task has no future run), keyed by task name. The name is
        /// taskName, followed by "_&lt;serial&gt;" for an attached device. With exact only the
        /// task of that name is looked up; otherwise its "_backup" task follows it. The
        /// Collection is empty when no such task exists.
        /// </summary>
        public static Collection GetWarrantyTasks(GenericProductBase product, string taskName, bool exact)
        {
            Collection tasks = new Collection();
            try
            {
                string productTaskName = taskName;
                if (product != null && product.IsAttachedProduct)
                {
                    productTaskName += "_" + product.SerialNumber;
                }

                using (TaskService taskService = new TaskService())
                {
                    AddTaskToCollection(tasks, taskService, productTaskName);
                    if (!exact)
                    {
                        AddTaskToCollection(tasks, taskService, productTaskName + "_backup");
                    }
                }
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Exception in GetWarrantyTasks(" + taskName + "): " + ex.Message);
                }
            }
            return tasks;
        }

        private static void AddTaskToCollection(Collection tasks, TaskService taskService, string taskName)
        {
            using (Task task = taskService.GetTask(taskName))
            {
                if (task != null)
                {
                    tasks.Add(new DictionaryEntry(task.Name, task.NextRunTime), task.Name);
                }
            }
        }

        /// <summary>
        /// Repairs the weekly device scan task: unless it runs this program with /DeviceScanR6
        /// every 7 days without end, it is registered again that way, keeping its next run time
        /// when that is still ahead. A missing task is registered again too.
        /// </summary>
        public static void FixDeviceScanBug()
        {
            TimeSpan week = new TimeSpan(7, 0, 0, 0);
            try
            {
                bool isValid = false;
                DateTime nextRunTime = DateTime.MinValue;
                using (TaskService taskService = new TaskService())
                {
                    using (Task task = taskService.GetTask(Common.DeviceScanTaskName))
                    {
                        if (task != null)
                        {
                            nextRunTime = task.NextRunTime;
                            bool runsScan = false;
                            foreach (Microsoft.Win32.TaskScheduler.Action action in task.Definition.Actions)
                            {
                                ExecAction execAction = action as ExecAction;
                                if (execAction != null
                                    && string.Equals(execAction.Path.Trim('"'), AppExePath, StringComparison.OrdinalIgnoreCase)
                                    && string.Equals(execAction.Arguments, Common.DeviceScanSwitch, StringComparison.OrdinalIgnoreCase))
                                {
                                    runsScan = true;
                                }
                            }
                            bool repeatsWeekly = false;
                            foreach (Trigger trigger in task.Definition.Triggers)
                            {
                                if (trigger.Enabled && trigger.Repetition.Interval == week && trigger.Repetition.Duration == TimeSpan.Zero)
                                {
                                    repeatsWeekly = true;
                                }
                            }
                            isValid = runsScan && repeatsWeekly;
                        }
                    }
                }

                if (!isValid)
                {
                    if (DebugLog.IsDebug)
                    {
                        DebugLog.LogDebugMessage("Repairing the weekly device scan task");
                    }
                    RegisterTask(Common.DeviceScanTaskName,
                                    Common.AppProductName + ": Weekly device scan",
                                    Common.DeviceScanSwitch,
                                    week, nextRunTime > DateTime.Now ? nextRunTime : DateTime.MinValue, true);
                }
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Exception in FixDeviceScanBug: " + ex.Message);
                }
            }
        }

        /// <summary>
        /// Registers a task without a trigger that runs exePath with arguments when StartTask
        /// starts it. It keeps the library's default run level, so the program runs with the
        /// user's normal rights even when the app itself runs elevated.
        /// </summary>
        public static void RegisterInstantTask(string taskName, string description, string exePath, string arguments)
        {
            try
            {
                using (TaskService taskService = new TaskService())
                {
                    TaskDefinition taskDefinition = taskService.NewTask();
                    taskDefinition.RegistrationInfo.Description = description;
                    taskDefinition.Actions.Add(new ExecAction(exePath, arguments, Path.GetDirectoryName(exePath)));
                    ApplySettings(taskDefinition, false);
                    taskService.RootFolder.RegisterTaskDefinition(taskName, taskDefinition, TaskCreation.CreateOrUpdate, null, null, TaskLogonType.InteractiveToken, null);
                }
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Exception in RegisterInstantTask(" + taskName + "): " + ex.Message);
                }
            }
        }

        /// <summary>
        /// Runs the registered task now.
        /// </summary>
        public static void StartTask(string taskName)
        {
            try
            {
                using (TaskService taskService = new TaskService())
                {
                    using (Task task = taskService.GetTask(taskName))
                    {
                        if (task != null)
                        {
                            task.Run();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Exception in StartTask(" + taskName + "): " + ex.Message);
                }
            }
        }
    }
}
