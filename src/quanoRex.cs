/*
 * Declares quanoRex, an empty MonoBehaviour with no members.
 */
using UnityEngine;
using MEC;
using UnityEngine.SceneManagement;
using Firebase;
using Firebase.Auth;
using DG.Tweening;
using Firebase.Database;

public class quanoRex : MonoBehaviour {}
