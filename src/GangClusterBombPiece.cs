/*
 * Moves one cluster bomb piece along an arc from the bomb center to a random landing point, then
 * explodes it and returns it to the pool. Init resets every field, because pooled objects are
 * reused. It then picks the landing point and the arc shape and starts TrackingScript.
 * TrackingScript moves the piece each frame along the arc and spins it. Once the piece drops below
 * its start height, it creates the explosion damage there.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using DeltaDNA;

class GangClusterBombPiece : MonoBehaviour
{
	GameObject ammoExplosionResource;
	
	float _range; //point range	
			
	Vector3 _XZDirection = Vector3.zero;
	
	Vector3 _rotationDirection = Vector3.zero;
	
	Vector3 _hitPos = Vector3.zero;
	
	Vector3 _totalTravelDistance = Vector3.zero;
	Vector3 _halfdistance = Vector3.zero;
	
	float _maxDeltaHeight = 0;
	float _angleMultiplier = 0;
	
	int _damage = 0;
	float _damageRange = 0;
	float _speed = 2;
	
	float _travelTime = 0;
	
	internal void Init( Vector3 location, float range, float damageRange, int damage)
	{
		ammoExplosionResource = Resources.Load("Particles/GangItems/GangClusterExplosion02Particle") as GameObject;
		
		
		_XZDirection = Vector3.zero;
		_rotationDirection = Vector3.zero;
		
		_maxDeltaHeight = 0;
		_angleMultiplier = 0;
		
		_totalTravelDistance = Vector3.zero;
		_halfdistance = Vector3.zero;
		
		_hitPos = location;
		_range = range;
	
		_damage = damage;
		_damageRange = damageRange;

		_travelTime = 0;
		
		// Travel speed comes from the piece's special effect value, truncated to a whole number.
		_speed = (int)UnitManager.Instance.GetConsumableSpecialEffect(PowerupType.GangClusterBombPiece);
		
		Vector3 rotateVector = new Vector3(0,Random.Range(0f,359f),0);
		// The offset is (1,0,1) times a random length r from 0.1 to the range, so its length is
		// r·√2 before the random rotation about Y.
		Vector3 offset = new Vector3(1,0,1)*Random.Range (0.1f,_range);
		
		_XZDirection = _hitPos + (Quaternion.Euler(rotateVector) * (offset)); 
		
		// The arc peak equals the horizontal travel length. For r = 2, the length is about 2.83,
		// so halfDistance is about 1.41 and _angleMultiplier is -2.83/2 ≈ -1.41. Height is a·(d −
		// half)² + peak, which is 0 at the start, 2.83 at the midpoint and 0 again at the landing
		// point.
		_maxDeltaHeight = offset.magnitude;	
		float halfDistance = offset.magnitude/2;
		_angleMultiplier = -_maxDeltaHeight/(halfDistance*halfDistance);
		
		_totalTravelDistance.x = _XZDirection.x - _hitPos.x;
		_totalTravelDistance.z = _XZDirection.z - _hitPos.z;
		_totalTravelDistance.y = 0;
		_halfdistance = _totalTravelDistance / 2;

		// A random spin rate of up to 359 degrees per second on each axis is scaled by 0.2 to 1.
		_rotationDirection = (new Vector3(Random.Range(0f,359f), Random.Range(0f,359f), Random.Range(0f,359f))*Random.Range(0.2f,1f));

		StartCoroutine(TrackingScript());
	}

	IEnumerator TrackingScript()
	{
		_travelTime = 0;
		while(_travelTime < 20 || gameObject != null || this != null)
		{
			yield return null;
			
			Vector3 currentTravelDistance = Vector3.zero;
			float currentTravelDistanceMagnitude = 0;
			
			_travelTime += Time.deltaTime;
			
			if(gameObject != null && gameObject.transform != null)
			{
				Vector3 newPosition = gameObject.transform.position;
				
				// On the first frame the piece sits at the start height and at least 0.14 away
				// from the landing point, so the arc begins. Once the distance passes the full
				// travel length, the height goes negative and the next check breaks out.
				if( Vector3.Distance(newPosition, _XZDirection) > 0.01f && newPosition.y >= _hitPos.y)
				{
					// Horizontal progress grows linearly with elapsed time times speed along the
					// fixed direction.
					currentTravelDistance = _totalTravelDistance.normalized*_travelTime*_speed;							
					// The distance from the midpoint of the path feeds the parabola for the
					// height.
					currentTravelDistanceMagnitude = (currentTravelDistance - _halfdistance).magnitude;					
					currentTravelDistance.y = _angleMultiplier*currentTravelDistanceMagnitude*currentTravelDistanceMagnitude + _maxDeltaHeight;
					
					newPosition = _hitPos + currentTravelDistance;
					gameObject.transform.position = newPosition;
					
					gameObject.transform.Rotate(_rotationDirection*Time.deltaTime);
				}
				else
				{
					break;
				}
			}
		}
		// The explosion happens at the piece's last position, which can lie slightly past the
		// landing point and below the start height.
		if(gameObject != null)
		{
			ExplosiveDamage ed = new ExplosiveDamage(
				null, 
				gameObject.transform.position, 
				_damageRange, 
				_damage, 
				ammoExplosionResource,
				1f,
				"SFX/explosion_0",
				1000f,
				true,
				true
				);

			// The piece is returned through the pool rather than destroyed, so Init must prepare
			// it again on its next use.
			ObjectPoolManager.DestroyPooled(gameObject);
		}
	}
}
