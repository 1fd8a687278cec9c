namespace Once.CoachBoard.DAL.Repositories;

/// <summary>
/// Keeps the auto-save writes issued on window deactivation and close
/// reachable at process exit. Both deactivation and the close handler fire
/// the write as a detached background task, so app shutdown can otherwise
/// beat the write to the database.
/// </summary>
public static class PendingBoardSaves
{
    static readonly object gate = new();
    static readonly System.Collections.Generic.List<System.Threading.Tasks.Task> pending = new();

    /// <summary>
    /// True while no registered write is still pending.
    /// </summary>
    public static bool IsEmpty
    {
        get
        {
            lock (gate)
            {
                PruneCompleted();
                return pending.Count == 0;
            }
        }
    }

    public static void Register(System.Threading.Tasks.Task? task)
    {
        if (task is null) return;
        lock (gate)
        {
            PruneCompleted();
            // A task already finished when registered is logged here, because no continuation is
            // attached to it.
            if (task.IsCompleted)
            {
                LogIfFaulted(task);
                return;
            }
            pending.Add(task);
        }
        // Removal runs on a continuation so the list does not keep finished tasks; the lock guards
        // against Register and DrainAsync touching the list at the same time.
        _ = task.ContinueWith(
            finished =>
            {
                lock (gate)
                    pending.Remove(finished);
                LogIfFaulted(finished);
            },
            System.Threading.Tasks.TaskScheduler.Default);
    }

    static void LogIfFaulted(System.Threading.Tasks.Task task)
    {
        if (task.IsFaulted)
            System.Console.WriteLine(
                $"Pending board save failed: {task.Exception?.GetBaseException().Message}");
    }

    /// <summary>
    /// Waits for every pending write, including writes registered while
    /// draining, never past the deadline: a hung database must not hang the
    /// process.
    /// </summary>
    public static async System.Threading.Tasks.Task DrainAsync(System.TimeSpan deadline)
    {
        var elapsed = System.Diagnostics.Stopwatch.StartNew();
        // Loops because writes registered during an await are not in the current batch; each pass
        // snapshots the list again.
        while (true)
        {
            System.Threading.Tasks.Task[] batch;
            lock (gate)
            {
                PruneCompleted();
                if (pending.Count == 0) break;
                batch = pending.ToArray();
            }
            // A timed-out WaitAsync throws TimeoutException into the catch below; the next pass
            // then finds remaining at or below zero, logs and stops.
            var remaining = deadline - elapsed.Elapsed;
            if (remaining <= System.TimeSpan.Zero)
            {
                System.Console.WriteLine(
                    "Pending board saves did not finish before the shutdown deadline");
                break;
            }
            try
            {
                await System.Threading.Tasks.Task.WhenAll(batch)
                    .WaitAsync(remaining);
            }
            catch
            {
                // Faults are logged per task; keep draining until the
                // deadline instead of abandoning the batch on the first error.
            }
        }
    }

    static void PruneCompleted()
    {
        // A completed task is pruned whether it succeeded, faulted or was cancelled; its fault is
        // logged by its continuation or by Register.
        pending.RemoveAll(task => task.IsCompleted);
    }
}
