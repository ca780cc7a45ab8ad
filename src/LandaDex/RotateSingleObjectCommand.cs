/*
 * Records a rotation that has already happened, so it can be undone and redone by writing the
 * stored position and rotation back to productTransform.
 */
using UnityEngine;

namespace LandaDex
{
    public class RotateSingleObjectCommand : NewICommand
    {
        private GameObject _objectToRotate;
        private Quaternion _preRotation;
        private Vector3 _prePosition;

        private Quaternion _afterRotation;
        private Vector3 _afterPosition;

        Transform productTransform;
        /// <summary>
        /// The after-state is read from the target's transform at construction, so the command must
        /// be built once the rotation is finished; it is then applied to productTransform, not to
        /// the target.
        /// </summary>
        public RotateSingleObjectCommand(GameObject target, Quaternion preRotation , Vector3 prePosition , Transform productTransform)
        {
            _objectToRotate = target;
            _preRotation = preRotation;
            _prePosition = prePosition;
            this.productTransform = productTransform;
            _afterPosition = _objectToRotate.transform.position;
            _afterRotation = _objectToRotate.transform.rotation;
        }
        public void Execute()
        {

        }
        public void Undo()
        {
            productTransform.position = _prePosition;
            productTransform.rotation = _preRotation;
        }
        public void Redo()
        {
            productTransform.position = _afterPosition;
            productTransform.rotation =_afterRotation;
        }

    }
}
