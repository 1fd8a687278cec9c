using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using Once.CoachBoard.DAL.Repositories;
using Once.CoachBoard.Infrastructure.DatabaseModels;
using Once.CoachBoard.UI.Core;

namespace Once.CoachBoard.UI.ViewModels
{
   public class CommonViewModel
   {
      private readonly TrainingRepository repository;
      private DBTraining training;

      // Dirty tracking: se compara el último contenido escrito por el repositorio (notificado en
      // cada serialización) con el último guardado manual (export XML a disco).
      private readonly object unsavedLock = new();
      private byte[] savedBytes;               // último contenido guardado conocido
      private byte[] lastWrittenBytes;         // último contenido serializado por el repositorio
      private bool hasUnsavedChanges;
      private bool pendingChange;              // hay cambios pendientes de serializar
      private Action<bool> unsavedChanged;

      public TrainingRepository Repository => repository;

      public DBTraining Training => training;

      /// <summary>
      /// Action triggered when the edit training view is requested
      /// </summary>
      public Action EditTraining { get; set; }

      /// <summary>
      /// Action triggered when training properties are edited
      /// </summary>
      public Action OnTrainingEdited { get; set; }

      /// <summary>
      /// The go back button action
      /// </summary>
      public readonly Action GoBack;

      /// <summary>
      /// The dialog service.
      /// </summary>
      public DialogService DialogService { get; private set; }

      private bool applicationTypeIsWeb = false;

      public bool ApplicationTypeIsWeb => applicationTypeIsWeb;

      private bool televisionMode = false;

      public bool TelevisionMode
      {
         get => televisionMode;
         set { televisionMode = value; }
      }

      /// <summary>
      /// Indica si el CoachBoard se ha abierto desde el módulo de Dibujo (DrawView).
      /// </summary>
      private readonly bool isCoachBoardRunFromDrawView;

      public bool IsCoachBoardRunFromDrawView => isCoachBoardRunFromDrawView;

      public CommonViewModel(
         DBTraining training,
         bool applicationTypeIsWeb = false,
         TrainingRepository repository = null,
         Action goBack = null,
         DialogService dialogService = null,
         IEnumerable<string> enabledFeatures = null,
         bool isCoachBoardRunFromDrawView = false,
         bool televisionMode = false)
      {
         // These run before the fields are assigned and change the passed training in place. A
         // null training is skipped by both.
         AddDefaultBoardDuration(training);
         // Early adopters may have tactical boards without Order property
         AddTacticalBoardOrder(training);
         this.repository = repository;
         this.training = training;
         this.GoBack = goBack;
         this.applicationTypeIsWeb = applicationTypeIsWeb;
         this.isCoachBoardRunFromDrawView = isCoachBoardRunFromDrawView;
         this.DialogService = dialogService;
         this.televisionMode = televisionMode;
         if (enabledFeatures == null)
         {
            EnabledFeatures = new List<string>();
         }
         else
         {
            // This copies the list, but into a static field, so each new instance replaces the
            // feature list for all instances.
            EnabledFeatures = enabledFeatures.ToList();
         }
      }

      /// <summary>
      /// Remplaza la referencia interna del training.
      /// </summary>
      public void UpdateTraining(DBTraining training)
      {
         this.training = training;
      }

      private void AddTacticalBoardOrder(DBTraining training)
      {
         if (training != null)
         {
            // Early adopters may have tactical boards without Order property
            foreach (DBCoachBoard board in training.TacticalBoards)
            {
               // IndexOf runs on every pass, and Order is rewritten 1-based from the list
               // position. With duplicate references, every duplicate gets the Order of its first
               // occurrence.
               int index = training.TacticalBoards.IndexOf(board);
               board.Order = index + 1;
            }
         }
      }

      private void AddDefaultBoardDuration(DBTraining training)
      {
         // Early adopters may have tactical boards without default transition duration
         if (training != null && training.TacticalBoards.Count == 1 &&
             training.TacticalBoards.FirstOrDefault().TransitionDuration == 0)
         {
            training.TacticalBoards.FirstOrDefault().TransitionDuration = DBCoachBoard.DefaultTransitionDuration;
         }
      }

      // ------------------------------------------------------------------
      // Unsaved changes tracking
      // ------------------------------------------------------------------

      /// <summary>
      /// Devuelve true si hay cambios sin guardar.
      /// </summary>
      public bool HasUnsavedChanges
      {
         get
         {
            lock (unsavedLock)
            {
               return hasUnsavedChanges;
            }
         }
      }

      /// <summary>
      /// Inicializa el seguimiento de cambios sin guardar: captura el estado actual del training
      /// como "estado guardado" y se subscribe al aviso de escritura del repositorio.
      /// </summary>
      public void StartUnsavedTracking(Action<bool> onChanged)
      {
         // Serialises outside the lock. Both baselines start from the same bytes, so tracking
         // begins with no unsaved changes.
         byte[] initial = repository.DatabaseContext.SaveToBytes(training);
         lock (unsavedLock)
         {
            savedBytes = initial;
            lastWrittenBytes = initial;
            hasUnsavedChanges = false;
            pendingChange = false;
            unsavedChanged = onChanged;
         }

         // Subscribes after the baselines are set, so a serialisation notice that arrives early
         // finds non-null bytes to compare. Calling this twice adds the handler twice.
         repository.TrainingSerialized += OnTrainingSerialized;
      }

      /// <summary>
      /// Serializa el training y escribe el XML usando el stream que devuelve openWrite
      /// y tras escribir marca el estado guardado.
      /// </summary>
      public async Task SaveXmlProjectAsync(Func<Task<Stream>> openWrite)
      {
         var bytes = repository.DatabaseContext.SaveToBytes(training);

         // Registrar el estado actual del training como último contenido serializado.
         if (unsavedChanged != null) OnTrainingSerialized(training, bytes);

         // openWrite supplies the destination. The stream is disposed asynchronously once the
         // bytes are written.
         await using (var stream = await openWrite())
         {
            await stream.WriteAsync(bytes);
         }

         // Tratar el XML exportado manualmente como nuevo "estado guardado" del proyecto.
         MarkXmlSaved(bytes);
      }

      private void MarkXmlSaved(byte[] bytes)
      {
         lock (unsavedLock)
         {
            savedBytes = bytes;
         }
         RecomputeUnsaved();
      }

      /// <summary>
      /// Marca manualmente que hay cambios pendientes. No hace nada si no hay tracking activo.
      /// </summary>
      public void MarkPendingChange()
      {
         // If tracking is not active, this returns before touching any state.
         if (unsavedChanged == null) return;
         lock (unsavedLock)
         {
            pendingChange = true;
         }
         RecomputeUnsaved();
      }

      private void OnTrainingSerialized(DBTraining training, byte[] bytes)
      {
         // Ignores notices for any other training instance. After UpdateTraining swaps the
         // reference, writes of the previous object no longer affect the flag.
         if (!ReferenceEquals(training, this.training)) return;

         lock (unsavedLock)
         {
            lastWrittenBytes = bytes;
            // A completed serialisation clears the pending flag. The byte comparison then decides
            // alone whether changes are unsaved.
            pendingChange = false;
         }
         RecomputeUnsaved();
      }

      /// <summary>
      /// Computes the flag under the lock but invokes the handler outside it, so a handler that
      /// reads HasUnsavedChanges cannot deadlock. The handler runs only when the flag actually
      /// changes.
      /// </summary>
      private void RecomputeUnsaved()
      {
         Action<bool> handler;
         bool nowUnsaved;
         lock (unsavedLock)
         {
            // This returns early until StartUnsavedTracking has set both baselines.
            if (lastWrittenBytes == null || savedBytes == null) return;
            // Unsaved means a change is pending or the last written bytes differ from the last
            // saved ones. For example, 2 arrays of equal length with 1 differing byte count as
            // unsaved.
            nowUnsaved = pendingChange || !lastWrittenBytes.AsSpan().SequenceEqual(savedBytes.AsSpan());
            if (nowUnsaved == hasUnsavedChanges) return;
            hasUnsavedChanges = nowUnsaved;
            handler = unsavedChanged;
         }

         handler?.Invoke(nowUnsaved);
      }

      /// <summary>
      /// Checks whether a feature is enabled
      /// </summary>
      /// <param name="featureName">Name of the feature to check</param>
      /// <returns>True if the feature is enabled, otherwise false</returns>
      public bool IsFeatureEnabled(string featureName)
      {
         // This throws if featureName is null. Feature names are compared without regard to case.
         return !string.IsNullOrEmpty(EnabledFeatures.Find(x => string.Compare(x.ToLowerInvariant(), featureName.ToLowerInvariant(), StringComparison.OrdinalIgnoreCase) == 0));
      }

      public static List<string> EnabledFeatures = new();
   }
}
