namespace Halfling.Scene.Dim2 {

	using Halfling.Geometry;
	using Halfling.Geometry.Dim2;
	using Halfling.Geometry.Dim3;

	/// <summary>
	/// CameraC takes the form of a Component and provides a ViewTransform and ProjectionTransform, which
	/// you can use to see things in the scenegraph.
	/// </summary>
	public class CameraC : Component {

		private Geometry.Dim3.Matrix _cachedCameraTransform3D;

		/// <summary>
		/// Gets the Camera Transform
		/// </summary>
		public Geometry.Dim3.Matrix CameraTransform {
			get {
				// The 3D matrix is built lazily and reset to null whenever the transform or the
				// lens size changes. With no node attached, identity is cached, and it is not
				// rebuilt when the component is later attached.
				if(_cachedCameraTransform3D == null) {
					if(Node != null) {
						// A lens of size s maps to the span from -1 to 1, so s = 10 scales by 0.2.
						// Inverting the world transform moves the scene into camera space before
						// that scale is applied.
						Geometry.Dim2.Matrix transform = Geometry.Dim2.Matrix.Scaling(2 / (Node.Properties.Get<CameraLensSizeP>(true).Value));
						_cachedCameraTransform3D = (transform * Node.WorldTransform.Invert()).To3D();
					} else {
						_cachedCameraTransform3D = Geometry.Dim3.Matrix.Identity;
					}
				}
				return _cachedCameraTransform3D;
			}
		}

		/// <summary>
		/// Gets the Scene Root used to render.
		/// </summary>
		public SceneRoot RenderRoot {
			get {
				if(Node == null) {
					return null;
				}
				return Node.Root;
			}
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="CameraC"/> class.
		/// </summary>
		public CameraC() {
			AddPropertyOutdatedHandler(typeof(Geometry.Dim2.Matrix), OnWorldTransformChanged);
			AddPropertyOutdatedHandler(typeof(CameraLensSizeP), OnCameraLensSizeChanged);
		}

		private void OnWorldTransformChanged(object sender, System.EventArgs e) {
			_cachedCameraTransform3D = null;
		}

		private void OnCameraLensSizeChanged(object sender, System.EventArgs e) {
			_cachedCameraTransform3D = null;
		}

	}

}
