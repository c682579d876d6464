/*
 * Moves one fruit projectile along an arc to a random point around its launch location and
 * explodes it on landing. Init stores the damage values, picks a target and a random flight time,
 * and derives the velocities. It then starts FlightPath, which integrates the motion each frame
 * before creating an ExplosiveDamage and destroying the object.
 */
using UnityEngine;
using System.Collections;

public class FruitBasketPieces : MonoBehaviour {
    GameObject _ammoExplosionResource;
    GameObject _instigator;
    Vector3 _targetPosition;
    float _range;
	float _area;
    int _damage;
	float elapsedTime;
	float velY;
	float velZ;
	float gravity = 10;
	float flightTime = 1;

    internal void Init(GameObject instigator, Vector3 location, float range,float damageRange, int damage)
    {
        _ammoExplosionResource = Resources.Load("Particles/Explosions/Buildings_Explosion") as GameObject;

        _instigator = instigator;
        _range = range;
		_area = damageRange;
        _damage = damage;
        // The target lies at a random yaw, at a distance between half the range and the full
        // range; for example, range 10 gives a point 5 to 10 units away.
        _targetPosition = location +
            Quaternion.Euler(0, UnityEngine.Random.Range(0f, 359f), 0) *
            (new Vector3(1f, 0, 1f).normalized * UnityEngine.Random.Range(_range/2.0f, _range));

        //---- Fall Path ----
        flightTime = UnityEngine.Random.Range(0.5f, 1.5f);
        transform.position = location;
        elapsedTime = 0;
        float dist = Vector3.Distance(location, _targetPosition);

        velZ = dist / flightTime;
        // A vertical speed of 0.5 times g times t brings the height back to zero after time t.
        // With gravity 10 and a flightTime of 1, velY is 5 and the arc peaks at 1.25.
        velY = 0.5f * gravity * flightTime;


        transform.rotation = Quaternion.LookRotation(_targetPosition - location);

        StartCoroutine(FlightPath());

    }

    IEnumerator FlightPath()
    {
        while (elapsedTime < flightTime)
        {
            transform.Translate(0, (velY - gravity * elapsedTime) * Time.deltaTime, velZ * Time.deltaTime, Space.Self);
            elapsedTime += Time.deltaTime;
            yield return null;
        }

        ExplosiveDamage fruitExplosion = new ExplosiveDamage(_instigator, this.gameObject.transform.position, _area, _damage, _ammoExplosionResource, 1, "SFX/explosion_0", 1000.0f, true, true, 1.0f, true, false);
        Destroy(this.gameObject, 1.0f);
    }

   
}
