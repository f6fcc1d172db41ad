using System.Collections.Generic;
using UnityEngine;

namespace AlvoRo
{
	/// <summary>
	/// Picks one item with chance proportional to its weight. Weights 1 and 3 give the second item
	/// three draws in four.
	/// </summary>
	public static class DropManager<I>
	{
		/// <summary>
		/// Генерит случайный объект из списка исходя из указанныъ весов.
		/// </summary>
		/// <param name="items">Список объектов и их веса.</param>
		public static I GenerateDrop (List<Pair<float, I>> items) {
			// An empty list yields default(I), which is null for reference types.
			if (items.Count == 0)
				return default (I);
			float maxWeight = 0f;
			// Ищем максимуум чтобы потом сгененрить случайное число от 0 до максимума
			foreach(Pair<float, I> itemPair in items)
				maxWeight += itemPair.X;
			float rndWeight = Random.Range (0, maxWeight);
			float weightSum = 0f; //сумма весов. Будем добавлять вес каждого предмета, и если эта сумма будет больше случайного числа, выдыем его
			foreach(Pair<float, I> itemPair in items){
				weightSum += itemPair.X; //добавим вес предмета
				if (weightSum >= rndWeight) //если рандом меньше веса - выдыем его.
					return itemPair.Y; // стало быть итем под таким весом мы и выдыем
			}
			return items[items.Count - 1].Y; //по идее тут ниче не должно быть и будет из за предупреждений - но выкидываем последний элемент - так быть не должно
		}
	}
}
