using EntityStates;
using R2API;
using RoR2;
using UnityEngine;

namespace PlayableDevastator
{
    internal static class Utils
    {
        /// <summary>
        /// Adds a state machine of that custom name to the body, starting in and returning to T.
        /// </summary>
        internal static EntityStateMachine NewStateMachine<T>(GameObject obj, string customName) where T : EntityState
        {
            EntityStateMachine stateMachine = obj.AddComponent<EntityStateMachine>();
            stateMachine.customName = customName;
            stateMachine.initialStateType = new SerializableEntityStateType(typeof(T));
            stateMachine.mainStateType = new SerializableEntityStateType(typeof(T));
            return stateMachine;
        }

        /// <summary>
        /// Makes the prefab an effect that plays the sound and lasts the duration, and registers it.
        /// </summary>
        internal static void RegisterEffect(GameObject effect, float duration, string soundName)
        {
            EffectComponent effectComponent = effect.AddComponent<EffectComponent>();
            effectComponent.soundName = soundName;
            effect.AddComponent<DestroyOnTimer>().duration = duration;
            ContentAddition.AddEffect(effect);
        }
    }
}
