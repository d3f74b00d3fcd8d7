/*
 * Builds a fan of sprite blocks by cloning one template block and rotating each clone around the Z
 * axis, then toggles their visibility and recolors them as a gauge. Create runs from Start and
 * fills the blocks list in index order, with the template at index 0. The show, reveal and color
 * methods all index that list, so they depend on Create having run first.
 */
using UnityEngine;


public class DriftTiltUI : MonoBehaviour {
	
	public int NumberOfBlocks = 30;
	public float AngleBetweenBlocks = 2f;
	public Color RedColor;
	public Color GreenColor;
	public Color YellowColor;
	public GameObject block;
	
	private bool _created = false;
	
	private System.Collections.ArrayList blocks = new System.Collections.ArrayList();
	
	private
	void Start ()
	{
		Create();
	}
	
	private 
	void Create()
	{
		// The template becomes block 0 at angle NumberOfBlocks*0.5*AngleBetweenBlocks, and clone i
		// gets (NumberOfBlocks*0.5-i)*AngleBetweenBlocks. For example, 30 blocks at 2 degrees span
		// +30 down to -28.
		block.transform.eulerAngles = new Vector3(0f, 0f,NumberOfBlocks*0.5f*AngleBetweenBlocks);
		UISprite temp = block.GetComponentInChildren<UISprite>( );
		temp.color = RedColor;
		temp.enabled = false;
		blocks.Add(temp);
		for(int i = 1; i < NumberOfBlocks; i++)
		{
			GameObject temp2 = (GameObject) (Object.Instantiate(block, block.transform.position, Quaternion.identity));
			temp2.transform.parent = transform;
			temp2.layer = LayerMask.NameToLayer("GUI");
			temp2.transform.localEulerAngles = new Vector3(0f, 0f, (NumberOfBlocks*0.5f-i)*AngleBetweenBlocks);
			temp2.transform.localScale = Vector3.one;
			
			UISprite temp3 = temp2.GetComponentInChildren<UISprite>( );
			temp3.color = RedColor;
			temp3.enabled = false;
			blocks.Add(temp3);
		}
		_created = true;
	}
	
	public void ShowTiltUI(bool show)
	{
		for(int i = 0; i < NumberOfBlocks; i++)
		{
			UISprite s = (UISprite)blocks[i];
			s.enabled = show;
		}
	}
	
	public void AnimateIn(float duration)
	{
		StartCoroutine(AnimateInWithDelay(duration));
	}
	
	private
	System.Collections.IEnumerator AnimateInWithDelay(float duration)
	{
		int middleBlock = (int) (NumberOfBlocks*0.5f);
		UISprite s = (UISprite)blocks[middleBlock];
		s.enabled = true;
		float timer  = 0;
		// With 30 blocks, middleBlock is 15 and numIterations is 14, so i runs from 1 to 13. Each
		// step enables the pair on either side of the middle once the timer passes duration/14.
		int numIterations = (int)((NumberOfBlocks-1f)/2);
		int i = 1;
		while(i < numIterations)
		{
			timer += Time.deltaTime;
			if(timer > duration/numIterations)
			{
				if(middleBlock-i>=0)
				{
					s = (UISprite)blocks[middleBlock-i];
					s.enabled = true;
				}
				if(middleBlock+i < blocks.Count)
				{
					s = (UISprite)blocks[middleBlock+i];
					s.enabled = true;
				}
				i++;
			}
			yield return new WaitForEndOfFrame();
			
		}
	}
	
	private float tempTimer;
	private float percent;
	
	public
	void SetGreenWindow(float percent, float position, float yellowEdgePercent)
	{
			// Example with 30 blocks, position 0.5, percent 0.2 and yellowEdgePercent 0.2: middle
			// is 15, green covers 12..18 and yellow covers 9..11 and 19..21, with the bounds
			// inclusive.
			int middle = (int)(NumberOfBlocks*position);
			int leftEdge = middle-(int)(NumberOfBlocks*percent*0.5f);
			int rightEdge = middle +(int)(NumberOfBlocks*percent*0.5f);
			int leftYellowEdge = leftEdge-(int)(NumberOfBlocks*yellowEdgePercent*0.5f);
			int rightYellowEdge = rightEdge +(int)(NumberOfBlocks*yellowEdgePercent*0.5f);
			for(int i =0; i < NumberOfBlocks; i++){
				UISprite s = (UISprite)blocks[i];
				if(i<leftYellowEdge||i> rightYellowEdge){
					s.color = RedColor;
				}else if(i < leftEdge || i > rightEdge){
					s.color = YellowColor;
				}else{
					s.color = GreenColor;
				}
			}
	}
	
	public
	void SetGreenEdges(float percent)
	{
			// With 30 blocks and percent 0.2, numEdgeBlocks is 3, so indices 0-2 and 28-29 turn
			// green, because the test is i > 27.
			int numEdgeBlocks = Mathf.CeilToInt(percent*NumberOfBlocks*0.5f);
			for(int i =0; i < NumberOfBlocks; i++)
			{
				UISprite s = (UISprite)blocks[i];
				if(i< numEdgeBlocks || i> NumberOfBlocks-numEdgeBlocks)
				{
		       
					s.color = GreenColor;
				}else
				{
					s.color = RedColor;
				}
			}
	}
}
