using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;

namespace WindowsGame1.CityXaml_1_0_7.TrafficControllers
{
    /// <summary>
    /// Newer-format controller enums; their values must match the older ones.
    /// </summary>
    public enum LightState
    {
        Active,
        Change,
        Clear
    }

    public enum Priority
    {
        RightOfWay,
        Yield,
        Blocked
    }

    public enum SignalPhase
    {
        Red,
        Yellow,
        Green,
        Blue,
    }

    /// <summary>
    /// Base of the signal controllers. A subclass runs its own state machine in updatePhase; this
    /// class times the phases, turns the current stage and light state into the signal phase of
    /// every crossing of the intersection, and keeps the user's manual stage.
    /// </summary>
    public abstract class TrafficController
    {
        protected int currentStageIndex;
        private DateTime? phaseStart;
        private ObservableCollection<Stage> _stages;

        protected TrafficController()
        {
            Stages = new ObservableCollection<Stage>();
        }

        /// <summary>
        /// Raised when stages are added, removed or replaced.
        /// </summary>
        public event Action StagesChanged;

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public Intersection Intersection { get; set; }

        public ObservableCollection<Stage> Stages
        {
            get
            {
                return _stages;
            }
            set
            {
                if (_stages != null)
                {
                    _stages.CollectionChanged -= stages_CollectionChanged;
                }
                _stages = value;
                if (_stages != null)
                {
                    _stages.CollectionChanged += stages_CollectionChanged;
                }
                StagesChanged?.Invoke();
            }
        }

        private void stages_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            StagesChanged?.Invoke();
        }

        /// <summary>
        /// Null when there are no stages. During a change (yellow) this is still the stage that is
        /// ending, because the subclasses switch stages only after it.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public Stage CurrentStage
        {
            get
            {
                if (currentStageIndex < 0 || currentStageIndex >= Stages.Count)
                {
                    return null;
                }
                return Stages[currentStageIndex];
            }
        }

        /// <summary>
        /// The 1-based display number of the stage the user holds, or null.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public int? ManualStageNumber { get; private set; }

        public void SetStageManual(int? displayNumber)
        {
            ManualStageNumber = displayNumber;
        }

        /// <summary>
        /// Adds new stages or drops them from the end; each change raises StagesChanged.
        /// </summary>
        public void SetStageCount(int count)
        {
            while (Stages.Count < count)
            {
                Stages.Add(new Stage());
            }
            while (Stages.Count > count)
            {
                Stages.RemoveAt(Stages.Count - 1);
            }
            currentStageIndex = Math.Max(0, Math.Min(currentStageIndex, Stages.Count - 1));
        }

        /// <summary>
        /// Called every frame, also while the simulation is paused (running false). Time in the
        /// current phase counts from the last time updatePhase reported a change. Without stages
        /// the signals are left as they are, so traffic goes through an unconfigured light.
        /// </summary>
        public void UpdateTrafficSignals(DateTime now, bool running)
        {
            if (Intersection == null || Stages.Count == 0)
            {
                return;
            }

            if (phaseStart == null)
            {
                phaseStart = now;
            }
            // Stages may have been removed since the index was set.
            currentStageIndex = Math.Max(0, Math.Min(currentStageIndex, Stages.Count - 1));

            // The user picks stages by display number, which starts at 1.
            int? requestedStageIndex = null;
            if (ManualStageNumber >= 1 && ManualStageNumber <= Stages.Count)
            {
                requestedStageIndex = ManualStageNumber.Value - 1;
            }

            if (updatePhase(now - phaseStart.Value, now, requestedStageIndex, running))
            {
                phaseStart = now;
            }

            applyPhases();
        }

        /// <summary>
        /// Cars read the phase of the intersection segments: red stops them, yellow stops those
        /// that still can, green lets them go and blue lets them go after yielding.
        /// </summary>
        private void applyPhases()
        {
            LightState light = getLightState();
            Stage stage = CurrentStage;

            foreach (CrossingInfo cr in Intersection.Crossings)
            {
                StageEntry entry = stage?.FirstOrDefault(e => e.Crossing == cr);
                SignalPhase phase;
                if (light == LightState.Clear || entry == null || entry.Priority == Priority.Blocked)
                {
                    phase = SignalPhase.Red;
                }
                else if (light == LightState.Change)
                {
                    phase = SignalPhase.Yellow;
                }
                else if (entry.Priority == Priority.Yield)
                {
                    phase = SignalPhase.Blue;
                }
                else
                {
                    phase = SignalPhase.Green;
                }

                foreach (SegPair sp in cr.CrossingPairs)
                {
                    sp.Item1.Phase = phase;
                    sp.Item2.Phase = phase;
                }
            }
        }

        /// <summary>
        /// Moves the state machine on; phaseLength is the time since the last change. Returns
        /// true when the phase changed.
        /// </summary>
        protected abstract bool updatePhase(TimeSpan phaseLength, DateTime now, int? userRequestedStageIndex, bool running);

        protected abstract LightState getLightState();

        /// <summary>
        /// A fresh controller of each kind, so the one picked can be given to an intersection.
        /// </summary>
        public static List<TrafficController> GetList()
        {
            return new List<TrafficController>
            {
                new AdaptiveTrafficLight(),
                new StopSign(),
                new TimedTrafficLight(),
            };
        }

        public override string ToString()
        {
            return GetType().Name;
        }
    }
}
