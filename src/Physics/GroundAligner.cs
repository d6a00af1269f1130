using AchievementsAndAds;
using UnityEngine;

namespace Physics
{
	/// <summary>
	/// Keeps a flat child of the skier model (a shadow blob) on the ground under the board, turned
	/// to the ground normal, and fades it in after a jump back to the track.
	/// </summary>
	public class GroundAligner
	{
		private const float FadeInSeconds = 0.5f;
		private readonly Transform target;
		private readonly Renderer[] renderers;
		private float alpha = 1f;

		public GroundAligner( Transform target )
		{
			this.target = target;
			renderers = target.GetComponentsInChildren<Renderer>();
		}

		/// <summary>The aligner for the named child, or null when the model has none.</summary>
		public static GroundAligner Find( GameObject root, string childName )
		{
			Transform child = root.transform.Find( childName );
			return child != null ? new GroundAligner( child ) : null;
		}

		/// <summary>Places the object at the ground point, its up axis along the normal, scaled by width.</summary>
		public void UpdatePosition( DoubleVector3 groundPoint, DoubleVector3 normal, float width )
		{
			target.position = groundPoint.Real();
			target.rotation = Quaternion.FromToRotation( Vector3.up, normal.Real() );
			if ( width > 0f )
			{
				target.localScale = new Vector3( width, 1f, width );
			}
		}

		/// <summary>Places the object at the ground point with its right axis along the given one.</summary>
		public void UpdatePosition( DoubleVector3 groundPoint, DoubleVector3 right )
		{
			target.position = groundPoint.Real();
			target.rotation = Quaternion.FromToRotation( Vector3.right, right.Real() );
		}

		/// <summary>Shows or hides the object; a newly shown object fades in from zero.</summary>
		public void UpdateVisuals( bool visible, bool fadeIn )
		{
			if ( fadeIn )
			{
				alpha = 0f;
			}
			foreach ( Renderer renderer in renderers )
			{
				renderer.enabled = visible;
			}
			ApplyAlpha();
		}

		public void ActualizeAlpha( float deltaTime )
		{
			if ( alpha >= 1f )
			{
				return;
			}
			alpha = Mathf.Min( 1f, alpha + deltaTime / FadeInSeconds );
			ApplyAlpha();
		}

		private void ApplyAlpha()
		{
			foreach ( Renderer renderer in renderers )
			{
				if ( renderer.material != null )
				{
					Color color = renderer.material.color;
					color.a = alpha;
					renderer.material.color = color;
				}
			}
		}
	}
}
