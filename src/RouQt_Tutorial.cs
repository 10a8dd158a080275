/*
 * Tutorial variant of the Bird roulette. Before play, a coroutine shows three dialogue lines, the
 * first two advanced by a click and the third by PerformTutorial reporting ready. It then runs the
 * same roulette and scoring. Finishing increments and saves the tutorial count for the type; once
 * the count reaches TutorialCount, QGo switches to the normal minigame.
 */
using UnityEngine;
using System.Collections.Generic;
using MEC;

public class RouQt_Tutorial : QMr.Ctl.QTE
{
	[SerializeField] private GameObject BG;
    
       private bool     first;
       private int        NID;
       
       private UISprite[] USp;
       private Color  origin;
       private Color selColor;
    
       private QMr.Ctl.QTE.Tmr spacing;

	// 튜토리얼 텍스트 연출
	[SerializeField]
	private GameObject      dialog;
	private bool            canGo;
	private bool            isEnd;
	/// <summary>
	/// Chain installed into the controller slot during the dialogue; passed by ref to each
	/// PerformTutorial in St.
	/// </summary>
	private QMr.Upr         tutor;
	private PerformTutorial[] contents;
    
	protected override void Awk()
	{
		ID        = E_SummonType.Bird;
		this.first = true;
	}
    
	protected override void St()
	{
		if( first )
		{
			USp = new UISprite[ 6 ];
            
			Transform _trn = BG.transform;
            
			for( int i = 0 ; i < 6 ; i++ ) USp[ i ] = _trn.GetChild( i ).GetComponent< UISprite >();
            
			origin   = USp[ 1 ].color;
			selColor = USp[ 0 ].color;
			
			// 튜토리얼 텍스트 연출
			contents = new PerformTutorial[4];
			for( int i=0 ; i<contents.Length ; i++ )
			{
				GameObject obj = NGUITools.AddChild( this.gameObject , dialog );
				contents[ i ] = obj.AddComponent< PerformTutorial >();
				contents[ i ].Set( i , new Vector3( 0.0f , 300.0f , 0.0f ) , ref tutor );
			}
		}
		else for( int i = 0 ; i < 6 ; i++ ) USp[ i ].color = origin;
        
		USp[ 0 ].color = selColor;

		// BG stays hidden here; WaitForPlayer shows it after the first line.
		SetClass();
	}
    
	private void Upr() { upr(); }
    
	private void RnAnm()
	{
		if( Input.GetMouseButtonDown( 0 ) )
		{
			spacing = new QMr.Ctl.QTE.Tmr( 0.3f );
			tm      = new QMr.Ctl.QTE.Tmr( 0.1f );

			for( int i = 0 ; i < 6 ; i++ ) USp[ i ].color = i.Equals( NID )? selColor: Color.gray; 
			upr = new QMr.Upr( EnAnm );
            
		}
		else if( tm.Rch )
		{
			USp[ NID ].color = origin;
			NID              = (NID + 1) % 6;
			USp[ NID ].color = selColor;
			tm               = new QMr.Ctl.QTE.Tmr( 0.05f );
		}
	}
    
	private void EnAnm()
	{
		if( first )
		{
			Color _col = selColor * ( tm.l2O + 0.8f );
			_col.a           = 1.0f;
			USp[ NID ].color = _col;
            
			if( spacing.Rch )
			{
				spacing = new QMr.Ctl.QTE.Tmr( 0.1f );
				tm      = new QMr.Ctl.QTE.Tmr( 0.1f );
				first   = false;
			}
		}
		else
		{
			USp[ NID ].color = selColor * ( tm.O2l + 0.8f );
            
			if( tm.Rch )
			{
				sco++;
                
				if( sco >= 5 )
				{
					sco = NID == 0 ? 6 : NID == 1 || NID == 2 ? NID + 1 : NID == 3 ? 1 : NID == 4 ? 4 : 7;
					BG.SetActive( false );

					for(int i=0;i<contents.Length ; i++) { contents[ i ].React(); }
					
					QMr.SaveCount[ ( int )ID -1 ]++;
					// Once the count reaches the limit, colors are reset and the first four
					// children of this object are destroyed before End.
					if(QMr.SaveCount[ ( int )ID -1 ] >= QMr.TutorialCount[ ( int )ID -1 ])
					{
						for(int i=0 ; i<6 ; i++) { USp[ i ].color = origin; }
						for(int i=0 ; i<4 ; i++) { Destroy( this.transform.GetChild( i ).gameObject ); }

						USp[ 0 ].color = selColor;
					}

					End();
					// Runs after End has deactivated the object; the saved value is the already
					// incremented count.
					SaveCount( ( int )ID -1 );
				}
				else
				{
					spacing = new QMr.Ctl.QTE.Tmr( 0.3f );
					tm      = new QMr.Ctl.QTE.Tmr( 0.1f );
					first = true;
				}
			}
		}
	}
	
	// 튜토리얼 텍스트 연출
	private void SetClass()
	{
		isEnd = false;
		Timing.RunCoroutine( WaitForPlayer() , Segment.SlowUpdate );
	}
	
	private System.Collections.Generic.IEnumerator<float> WaitForPlayer()
	{
		// Full-screen click catcher, reused if present and kept disabled until a line is ready.
		BoxCollider collider = GetComponent< BoxCollider >()!= null? GetComponent< BoxCollider >(): this.gameObject.AddComponent< BoxCollider >();
		collider.center = new Vector3( 0.0f , 306.0f , 0.0f );
		collider.size   = new Vector3( 720.0f , 1285.0f , 0.0f );
		collider.enabled = false;
		   
		// 튜토리얼 텍스트 대사 1
		canGo  = false;
		tutor += new QMr.Upr( Enter );
		// StUpr copies the chain, so every change to tutor is followed by another StUpr call.
		StUpr( tutor );
		while( !canGo ) { yield return Timing.WaitForOneFrame; };

		NID    = UnityEngine.Random.Range( 0, USp.Length );
		BG.SetActive( true );

		// 튜토리얼 텍스트 대사 2
		tutor -= new QMr.Upr( Enter );
		tutor += new QMr.Upr( IntroQTE );
		StUpr( tutor );
		canGo  = false;
		while( !canGo ) { yield return Timing.WaitForOneFrame; };

		// 튜토리얼 텍스트 대사 3
		tutor -= new QMr.Upr( IntroQTE );
		tutor += new QMr.Upr( IntroOperation );
		StUpr( tutor );
		while( !isEnd ) { yield return Timing.WaitForOneFrame; };
		
		tutor -= new QMr.Upr( IntroOperation );
		   
		tm       = new QMr.Ctl.QTE.Tmr( 0.05f );
		upr      = new QMr.Upr( RnAnm );
		StUpr( new QMr.Upr( Upr ) );
	}
	
	private void Enter()
	{
		if(canGo) return;
		
		PerformTutorial.InputContent( MainInfo.GetLang("sTutorial_005001") );
		// The collider, and with it the click that sets canGo, is enabled only while HasPrepared
		// returns true.
		GetComponent< BoxCollider >().enabled = PerformTutorial.HasPrepared();
	}
	   
	private void IntroQTE()
	{
		if(canGo) return;
		
		PerformTutorial.InputContent( MainInfo.GetLang("sTutorial_005002") );
		GetComponent< BoxCollider >().enabled = PerformTutorial.HasPrepared();
	}
	   
	private void IntroOperation()
	{
		PerformTutorial.InputContent( MainInfo.GetLang("sTutorial_005003") );
		isEnd = PerformTutorial.HasPrepared();
	}

	// 튜토리얼 텍스트 연출
	private void OnClick()
	{
		// NGUI click, accepted only while the collider is enabled. It disables the collider, so
		// one click advances one line.
		if( GetComponent< BoxCollider >().enabled )
		{
			canGo = true;
			GetComponent< BoxCollider >().enabled = false;
		}
	}
}
